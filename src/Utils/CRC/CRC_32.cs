/*
 * Computes a bitwise CRC-32, most significant bit first, with the remainder starting at 0 and no
 * final XOR. Because of this, data followed by its own CRC in big-endian order gives a remainder
 * of 0, which PacketReceiver checks for. The polynomial comes from the constructor, and
 * GeneracniPolynomRefresh can replace it for later calls.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.Utils.CRC
{
    public class CRC_32
    {
        private uint _generacniPolynom;

        public CRC_32(uint generacniPolynom)
        {
            _generacniPolynom = generacniPolynom;
        }

        public CRC_32()
        {
            // DefaultCRCPolynom.CRC_32_polynom is 0x04C11DB7, the same polynomial as
            // CommunicationSettings.Crc32GeneratingPolynomial.
            _generacniPolynom = DefaultCRCPolynom.CRC_32_polynom;
        }

        public void GeneracniPolynomRefresh(uint generacniPolynom)
        {
            _generacniPolynom = generacniPolynom;
        }

        /// <summary>
        /// Example with 0x04C11DB7: byte 0x01 makes the remainder 0x01000000, and seven shifts
        /// bring it to 0x80000000. The eighth step sees bit 31 set and gives 0 ^ 0x04C11DB7, so the
        /// CRC of [0x01] is 0x04C11DB7.
        /// </summary>
        private uint CRC_compute(uint crcRemainder, byte inputData)
        {
            crcRemainder ^= ((uint)inputData) << 24;

            // 1 << 31 is a negative int, so the & in the test below is done in long. Its result is
            // 0x80000000, a positive value, exactly when bit 31 is set.
            for (byte bitsCount = 8; bitsCount > 0; bitsCount--)
            {
                // CRC-32 Check bit 31
                if ((crcRemainder & (1 << 31)) > 0)
                {
                    crcRemainder = (crcRemainder << 1) ^ _generacniPolynom;
                }
                else
                {
                    crcRemainder = crcRemainder << 1;
                }
            }

            return crcRemainder;
        }

        public uint GetCrc_FromPartOfByteArray(byte[] poleDat, int poleSize)
        {
            int byteIndex = 0;
            uint crcRemainder = 0x00000000;

            // Reads indexes 0 through poleSize - 1. A poleSize of 0 or less returns 0, and a size
            // beyond the array length throws IndexOutOfRangeException.
            while (poleSize > byteIndex)
            {
                crcRemainder = CRC_compute(crcRemainder, poleDat[byteIndex]);
                byteIndex++;
            };

            return crcRemainder;
        }

        public uint GetCrc_FromByteArray(byte[] poleDat)
        {
            return GetCrc_FromPartOfByteArray(poleDat, poleDat.Length);
        }


        public uint GetCrc_FromByteList(List<byte> dataList)
        {
            int byteIndex = 0;
            uint crcRemainder = 0x00000000;

            while (dataList.Count > byteIndex)
            {
                crcRemainder = CRC_compute(crcRemainder, dataList[byteIndex]);
                byteIndex++;
            };

            return crcRemainder;
        }
    }
}
