/*
 * Appends values to a byte list in the layouts GetVariable reads: integers low byte first, float
 * and double as BitConverter bytes, strings as a fixed-size zero-padded field, and the CRC value
 * high byte first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CommunicationLibrary.Communication.Utils.Variables
{
    public static class PutVariable
    {
        public static void PutUint16(ref List<byte> dataList, UInt16 value)
        {
            dataList.Add((byte)value);
            // The byte cast keeps only the low eight bits, so each shift selects one byte; e.g.
            // 0x1234 appends 0x34 then 0x12.
            dataList.Add(((byte)(((value)) >> 8)));
        }

        public static void PutUint32(ref List<byte> dataList, UInt32 value)
        {
            dataList.Add((byte)value);
            dataList.Add(((byte)(((value)) >> 8)));
            dataList.Add((byte)(((value)) >> 16));
            dataList.Add((byte)(((value)) >> 24));
        }

        public static void PutFloat(ref List<byte> dataList, Single value)
        {
            byte[] arrByte;
            arrByte = BitConverter.GetBytes(value);

            dataList.Add(arrByte[0]);
            dataList.Add(arrByte[1]);
            dataList.Add(arrByte[2]);
            dataList.Add(arrByte[3]);
        }

        public static void PutDouble(ref List<byte> dataList, Double value)
        {
            byte[] arrByte;
            arrByte = BitConverter.GetBytes(value);

            dataList.Add(arrByte[0]);
            dataList.Add(arrByte[1]);
            dataList.Add(arrByte[2]);
            dataList.Add(arrByte[3]);
            dataList.Add(arrByte[4]);
            dataList.Add(arrByte[5]);
            dataList.Add(arrByte[6]);
            dataList.Add(arrByte[7]);
        }

        public static void PutString(ref List<byte> dataList, string value, int stringSize)
        {
            int strSizeCntr = 0;
            
            // At most stringSize-1 characters are copied, leaving room for the zero terminator;
            // each char keeps only its low byte.
            foreach (char c in value)
            {
                strSizeCntr++;
                if (stringSize <= strSizeCntr) break;
                dataList.Add((byte)c);
            }
            strSizeCntr++;
            dataList.Add(0);
            // Pads to exactly stringSize bytes: "AB" with size 4 gives 'A','B',0,0 and "ABCDE"
            // with size 3 gives 'A','B',0; a size below 1 still writes the single terminator.
            for(; strSizeCntr < stringSize; strSizeCntr++)
            {
                dataList.Add(0);
            }
        }

        public static void PutCrc32(ref List<byte> dataList, UInt32 value)
        {
            dataList.Add((byte)(((value)) >> 24));
            dataList.Add((byte)(((value)) >> 16));
            dataList.Add((byte)(((value)) >> 8));
            dataList.Add((byte)value);
        }
    }
}
