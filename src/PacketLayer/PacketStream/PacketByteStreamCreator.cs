/*
 * Turns a packet into bytes. Each CreatePacket overload writes the protocol byte and the header
 * fields, with multi-byte values least significant byte first. It then writes the payload,
 * followed by a CRC-32 over everything before it, most significant byte first. Each
 * CreateCodedPacket escapes that result with DataCoder and puts the border mark 0xC0 before and
 * after it, the form ReceivingProcessDecodingInputStream consumes. Overloads are picked by the
 * static type of the argument, so a Packet_v3 held in a Packet_v1 variable is written with the
 * version 1 layout and the hidden base fields.
 */
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.Utils.CRC;
using System.Collections.Generic;
using System.Linq;

namespace CommunicationLibrary.Communication.PacketLayer.PacketStream
{
    public class PacketByteStreamCreator
    {
        public byte[] CreatePacket(Packet_v1 packet)
        {
            CRC_32 crc32 = new CRC_32(CommunicationSettings.Crc32GeneratingPolynomial);
            // Layout: type, command, DataIdentificator low and high, error, payload, then four CRC
            // bytes. A 3-byte payload gives 5 + 3 + 4 = 12 bytes.
            byte[] _packetData = new byte[5 + packet.Data.Count + 4];
            _packetData[0] = packet.ProtocolType;
            _packetData[1] = packet.Command;
            // DataIdentificator 0x1234 is stored as 0x34 followed by 0x12.
            _packetData[2] = (byte)packet.DataIdentificator;
            _packetData[3] = (byte)(packet.DataIdentificator >> 8);
            _packetData[4] = packet.ErrorCode;

            for (int i = 0; i < packet.Data.Count; i++)
            {
                _packetData[5 + i] = packet.Data[i];
            }
            // The CRC covers every byte except the four slots it is about to fill.
            uint _crcUint = crc32.GetCrc_FromPartOfByteArray(_packetData, _packetData.Length - 4);

            // Big-endian CRC order is what makes the receiver's CRC over the whole frame, CRC
            // included, come out as 0.
            _packetData[5 + packet.Data.Count] = (byte)(_crcUint >> 24);
            _packetData[5 + packet.Data.Count + 1] = (byte)(_crcUint >> 16);
            _packetData[5 + packet.Data.Count + 2] = (byte)(_crcUint >> 8);
            _packetData[5 + packet.Data.Count + 3] = (byte)_crcUint;

            return _packetData;
        }

        public byte[] CreateCodedPacket(Packet_v1 packet)
        {
            byte[] _packetData = CreatePacket(packet);
            DataCoder _dataCoder = new DataCoder();
            List<byte> _codedPacket = _dataCoder.DataCoding(_packetData);

            // The leading mark makes the receiver process and flush any bytes it had buffered, so
            // they are not joined to this frame.
            List<byte> _packetForSending = new List<byte>() { CommunicationSettings.PacketBorderMark };
            _packetForSending.AddRange(_codedPacket);
            _packetForSending.Add(CommunicationSettings.PacketBorderMark);
            return _packetForSending.ToArray();
        }

        public byte[] CreatePacket(Packet_v2 packet)
        {
            CRC_32 crc32 = new CRC_32(CommunicationSettings.Crc32GeneratingPolynomial);
            // The version 2 header is 8 bytes: type, four command bytes, two identifier bytes,
            // error.
            byte[] _packetData = new byte[8 + packet.Data.Count + 4];
            _packetData[0] = packet.ProtocolType;
            // Command 0x000000A0 is written as A0 00 00 00.
            _packetData[1] = (byte)packet.Command;
            _packetData[2] = (byte)(packet.Command >> 8);
            _packetData[3] = (byte)(packet.Command >> 16);
            _packetData[4] = (byte)(packet.Command >> 24);
            _packetData[5] = (byte)packet.DataIdentificator;
            _packetData[6] = (byte)(packet.DataIdentificator >> 8);
            _packetData[7] = packet.ErrorCode;

            for (int i = 0; i < packet.Data.Count; i++)
            {
                _packetData[8 + i] = packet.Data[i];
            }
            uint _crcUint = crc32.GetCrc_FromPartOfByteArray(_packetData, _packetData.Length - 4);

            _packetData[8 + packet.Data.Count] = (byte)(_crcUint >> 24);
            _packetData[8 + packet.Data.Count + 1] = (byte)(_crcUint >> 16);
            _packetData[8 + packet.Data.Count + 2] = (byte)(_crcUint >> 8);
            _packetData[8 + packet.Data.Count + 3] = (byte)_crcUint;

            return _packetData;
        }

        public byte[] CreateCodedPacket(Packet_v2 packet)
        {
            byte[] _packetData = CreatePacket(packet);
            DataCoder _dataCoder = new DataCoder();
            List<byte> _codedPacket = _dataCoder.DataCoding(_packetData);

            List<byte> _packetForSending = new List<byte>() { CommunicationSettings.PacketBorderMark };
            _packetForSending.AddRange(_codedPacket);
            _packetForSending.Add(CommunicationSettings.PacketBorderMark);
            return _packetForSending.ToArray();
        }

        public byte[] CreatePacket(Packet_v3 packet)
        {
            CRC_32 crc32 = new CRC_32(CommunicationSettings.Crc32GeneratingPolynomial);
            // Version 3 inserts Target at index 1 and shifts every later field by one, giving a
            // 9-byte header.
            byte[] _packetData = new byte[9 + packet.Data.Count + 4];
            _packetData[0] = packet.ProtocolType;
            _packetData[1] = packet.Target;
            _packetData[2] = (byte)packet.Command;
            _packetData[3] = (byte)(packet.Command >> 8);
            _packetData[4] = (byte)(packet.Command >> 16);
            _packetData[5] = (byte)(packet.Command >> 24);
            _packetData[6] = (byte)packet.DataIdentificator;
            _packetData[7] = (byte)(packet.DataIdentificator >> 8);
            _packetData[8] = packet.ErrorCode;

            for (int i = 0; i < packet.Data.Count; i++)
            {
                _packetData[9 + i] = packet.Data[i];
            }
            uint _crcUint = crc32.GetCrc_FromPartOfByteArray(_packetData, _packetData.Length - 4);

            _packetData[9 + packet.Data.Count] = (byte)(_crcUint >> 24);
            _packetData[9 + packet.Data.Count + 1] = (byte)(_crcUint >> 16);
            _packetData[9 + packet.Data.Count + 2] = (byte)(_crcUint >> 8);
            _packetData[9 + packet.Data.Count + 3] = (byte)_crcUint;

            return _packetData;
        }

        public byte[] CreateCodedPacket(Packet_v3 packet)
        {
            byte[] _packetData = CreatePacket(packet);
            DataCoder _dataCoder = new DataCoder();
            List<byte> _codedPacket = _dataCoder.DataCoding(_packetData);

            List<byte> _packetForSending = new List<byte>() { CommunicationSettings.PacketBorderMark };
            _packetForSending.AddRange(_codedPacket);
            _packetForSending.Add(CommunicationSettings.PacketBorderMark);
            return _packetForSending.ToArray();
        }
    }
}
