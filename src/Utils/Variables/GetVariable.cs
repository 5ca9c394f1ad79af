/*
 * Reads values back out of a byte list at a given offset, the inverse of PutVariable: integers are
 * assembled low byte first, float and double go through BitConverter, strings stop at a zero byte,
 * and the CRC value is read high byte first. Every method first checks that the whole value fits
 * in the list and otherwise throws a plain Exception, returning no partial result.
 */
using System;
using System.Collections.Generic;


namespace CommunicationLibrary.Communication.Utils.Variables
{
    public static class GetVariable
    {
        public static UInt16 GetUint16(List<byte> dataList, int startReadIndex)
        {
            UInt16 realvalue;

            // Needs two bytes from startReadIndex; e.g. bytes 0x34,0x12 at the offset give 0x1234.
            if (dataList.Count >= startReadIndex + 2)
            {
                realvalue = (UInt16)dataList[startReadIndex];
                realvalue += (UInt16)(dataList[startReadIndex + 1] << 8);
            }
            else
                throw new Exception("List out of range access!!!");

            return realvalue;
        }

        public static UInt32 GetUint32(List<byte> dataList, int startReadIndex)
        {
            UInt32 realvalue;

            // Least significant byte first: 0x12,0x34,0x56,0x78 gives 0x78563412.
            if (dataList.Count >= startReadIndex + 4)
            {
                realvalue = (UInt32)dataList[startReadIndex];
                realvalue += (UInt32)(dataList[startReadIndex + 1]) << 8;
                realvalue += (UInt32)(dataList[startReadIndex + 2]) << 16;
                realvalue += (UInt32)(dataList[startReadIndex + 3]) << 24;
            }
            else
                throw new Exception("List out of range access!!!");

            return realvalue;
        }

        public static Single GetFloat(List<byte> dataList, int startReadIndex)
        {
            byte[] arrByte = new byte[4];
            Single realvalue;

            if (dataList.Count >= startReadIndex + 4)
            {
                arrByte[3] = dataList[startReadIndex + 3];
                arrByte[2] = dataList[startReadIndex + 2];
                arrByte[1] = dataList[startReadIndex + 1];
                arrByte[0] = dataList[startReadIndex];

                // BitConverter reads the bytes in the host's byte order, the same order PutFloat
                // writes them with.
                realvalue = BitConverter.ToSingle(arrByte, 0);
            }
            else
                throw new Exception("List out of range access!!!");

            return realvalue;
        }

        public static Double GetDouble(List<byte> dataList, int startReadIndex)
        {
            byte[] arrByte = new byte[8];
            Double realvalue;

            if (dataList.Count >= startReadIndex + 8)
            {
                arrByte[0] = dataList[startReadIndex];
                arrByte[1] = dataList[1 + startReadIndex];
                arrByte[2] = dataList[2 + startReadIndex];
                arrByte[3] = dataList[3 + startReadIndex];
                arrByte[4] = dataList[4 + startReadIndex];
                arrByte[5] = dataList[5 + startReadIndex];
                arrByte[6] = dataList[6 + startReadIndex];
                arrByte[7] = dataList[7 + startReadIndex];

                realvalue = BitConverter.ToDouble(arrByte, 0);
            }
            else
                throw new Exception("List out of range access!!!");

            return realvalue;
        }
  
        public static string GetString(List<byte> dataList, int startReadIndex, int stringSize)
        {
            string receivedString = "";

            // The bounds check covers the full field size even when the text ends earlier at a
            // zero byte.
            if (dataList.Count >= startReadIndex + stringSize)
            {
                for (int i = 0; i < stringSize; i++)
                {
                    if (dataList[startReadIndex + i] == 0) break;
                    // Each byte becomes the char with the same code, so values 0–255 map
                    // one-to-one and no text encoding is applied.
                    receivedString += ((char)dataList[startReadIndex + i]).ToString();
                }
            }
            else
                throw new Exception("List out of range access!!!");

            return receivedString;

        }
        public static UInt32 GetCrc32(List<byte> dataList, int startReadIndex)
        {
            UInt32 realvalue;

            if (dataList.Count >= startReadIndex + 4)
            {
                // High byte first, unlike GetUint32: 0x12,0x34,0x56,0x78 gives 0x12345678,
                // matching the order PutCrc32 writes.
                realvalue = (UInt32)dataList[startReadIndex + 3];
                realvalue += (UInt32)(dataList[startReadIndex + 2]) << 8;
                realvalue += (UInt32)(dataList[startReadIndex + 1]) << 16;
                realvalue += (UInt32)(dataList[startReadIndex + 0]) << 24;
            }
            else
                throw new Exception("List out of range access!!!");

            return realvalue;
        }
    }
}
