/*
 * Escapes and unescapes frame bodies so that the border byte 0xC0 never appears inside a frame.
 * Coding replaces 0xC0 with 0xDB 0xDC and 0xDB with 0xDB 0xDD, copying every other byte. Decoding
 * reverses this. The list and array overloads of DataCoding produce the same output.
 */
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.PacketStream
{
    public class DataCoder
    {
        public List<byte> DataCoding(List<byte> data)
        {
            // At worst every byte doubles, so twice the input length is the largest possible
            // output and the list never has to grow.
            List<byte> codedData = new List<byte>(2 * data.Count) { };

            for (int i = 0; i < data.Count; i++)
            {
                // Example: 01 C0 DB 05 becomes 01 DB DC DB DD 05.
                switch (data[i])
                {
                    case CommunicationSettings.PacketBorderMark:
                        codedData.Add(CommunicationSettings.CodingRule1.Byte1);
                        codedData.Add(CommunicationSettings.CodingRule1.Byte2);
                        break;

                    // 0xDB must be escaped too. Otherwise a literal 0xDB followed by 0xDC would
                    // decode as 0xC0.
                    case CommunicationSettings.CodingRule1.Byte1:
                        codedData.Add(CommunicationSettings.CodingRule2.Byte1);
                        codedData.Add(CommunicationSettings.CodingRule2.Byte2);
                        break;

                    default:
                        codedData.Add(data[i]);
                        break;
                }
            }

            return codedData;
        }

        public List<byte> DataCoding(byte[] data)
        {
            List<byte> codedData = new List<byte>(2 * data.Length) { };

            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == CommunicationSettings.PacketBorderMark)
                {
                    codedData.Add(CommunicationSettings.CodingRule1.Byte1);
                    codedData.Add(CommunicationSettings.CodingRule1.Byte2);
                }
                else if (data[i] == CommunicationSettings.CodingRule1.Byte1)
                {
                    codedData.Add(CommunicationSettings.CodingRule2.Byte1);
                    codedData.Add(CommunicationSettings.CodingRule2.Byte2);
                }
                else
                {
                    codedData.Add(data[i]);
                }
            }

            return codedData;
        }

        public List<byte> DataDecoding(List<byte> codedData)
        {
            List<byte> decodedData = new List<byte>(codedData.Count) { };

            int dataIndex = 0;

            while (dataIndex < codedData.Count)
            {
                // Example: DB DC 07 DB DD decodes to C0 07 DB.
                if (codedData[dataIndex] == CommunicationSettings.CodingRule1.Byte1)
                {
                    // A 0xDB as the very last byte has no partner and is kept as it is.
                    if (dataIndex + 1 >= codedData.Count)
                    {
                        decodedData.Add(codedData[dataIndex]);
                        return decodedData;
                    }

                    if (codedData[dataIndex + 1] == CommunicationSettings.CodingRule1.Byte2)
                    {
                        decodedData.Add(CommunicationSettings.PacketBorderMark);
                        dataIndex = dataIndex + 2;
                    }
                    else if (codedData[dataIndex + 1] == CommunicationSettings.CodingRule2.Byte2)
                    {
                        decodedData.Add(CommunicationSettings.CodingRule1.Byte1);
                        dataIndex = dataIndex + 2;
                    }
                    else
                    {
                        // A 0xDB followed by any other byte is kept literally, and the following
                        // byte is handled on its own in the next pass. For example, DB 41 decodes
                        // to DB 41.
                        decodedData.Add(codedData[dataIndex]);
                        dataIndex = dataIndex + 1;
                    }
                }
                else
                {
                    decodedData.Add(codedData[dataIndex]);
                    dataIndex = dataIndex + 1;
                }
            }

            return decodedData;
        }
    }
}
