/*
 * Reassembles packets from a byte stream. ReceivingProcessDecodingInputStream buffers bytes until
 * a border mark, unescapes them with DataCoder and passes them to ReceivingProcess. That method
 * checks the CRC-32, strips it and builds a Packet_v1, Packet_v2 or Packet_v3 from the protocol
 * byte. Results come only through events invoked on the caller's thread: OnPacketReceived with the
 * packet as object, OnPacketReceivingError for a bad CRC or a frame too short for its header, and
 * OnNotSupportedProtocolDetected for any other protocol byte.
 */
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.Utils.CRC;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.PacketStream
{
    public class PacketReceiver
    {
        public delegate void DlgOnPacketReceived(object packet);

        /// <summary>
        /// Subscribers receive an object. Packet_v3 derives from Packet_v2, which derives from
        /// Packet_v1, so type tests must check the most derived type first.
        /// </summary>
        public event DlgOnPacketReceived OnPacketReceived;

        public delegate void DlgOnPacketReceivingError();

        public event DlgOnPacketReceivingError OnPacketReceivingError;

        public delegate void DlgOnNotSupportedProtocolDetected();

        public event DlgOnNotSupportedProtocolDetected OnNotSupportedProtocolDetected;

        /// <summary>
        /// Holds the still-escaped bytes of the frame being received. It is cleared after each
        /// completed frame.
        /// </summary>
        private readonly List<byte> _data;

        public PacketReceiver()
        {
            OnPacketReceived = null;
            OnPacketReceivingError = null;
            _data = new List<byte>(CommunicationSettings.MaxPacketSize);
        }

        public void ReceivingProcessDecodingInputStream(byte inputByte)
        {
            bool isReceiveFullPacket = false;

            if (inputByte == CommunicationSettings.PacketBorderMark)
            {
                // A mark with nothing buffered is ignored, such as the opening mark of a frame or
                // the second of two adjacent marks.
                if (_data.Count > 0)
                {
                    isReceiveFullPacket = true;
                }
            }
            else
            {
                _data.Add(inputByte);
            }

            if (!isReceiveFullPacket)
            {
                return;
            }

            DataCoder _dataCoder = new DataCoder();
            List<byte> _decodedInputData = _dataCoder.DataDecoding(_data);

            // The buffer is cleared only after the handlers invoked inside ReceivingProcess have
            // returned.
            ReceivingProcess(_decodedInputData.ToArray());
            _data.Clear();
        }

        public void ReceivingProcess(byte[] inputData)
        {
            List<byte> _inputData = new List<byte>(inputData);

            CRC_32 crc32 = new CRC_32(CommunicationSettings.Crc32GeneratingPolynomial);
            uint _crc = crc32.GetCrc_FromByteList(_inputData);

            // Running the CRC over the payload plus its appended CRC yields 0 for an intact frame.
            // More than 4 bytes are required so that a protocol byte remains once the CRC is
            // removed.
            if (_crc == 0 && _inputData.Count > 4)
            {
                // Remove CRC32 bytes
                _inputData.RemoveAt(_inputData.Count - 1);
                _inputData.RemoveAt(_inputData.Count - 1);
                _inputData.RemoveAt(_inputData.Count - 1);
                _inputData.RemoveAt(_inputData.Count - 1);

                switch (_inputData[0])
                {
                    case (byte)ProtocolType.protocol_v1:
                        // A frame that passes the CRC check but is shorter than the 5-byte version
                        // 1 header is still an error. The version 2 and 3 cases require 8 and 9
                        // bytes.
                        if (_inputData.Count < 5)
                        {
                            OnPacketReceivingError?.Invoke();
                            break;
                        }

                        Packet_v1 _packet1 = new Packet_v1();

                        _packet1.Command = _inputData[1];
                        // Little-endian: bytes 0x34, 0x12 give DataIdentificator 0x1234.
                        _packet1.DataIdentificator = _inputData[2];
                        _packet1.DataIdentificator += (ushort)(_inputData[3] << 8);
                        _packet1.ErrorCode = _inputData[4];

                        for (int i = 5; i < _inputData.Count; i++)
                        {
                            _packet1.Data.Add(_inputData[i]);
                        }

                        OnPacketReceived?.Invoke(_packet1);
                        break;

                    case (byte)ProtocolType.protocol_v2:
                        if (_inputData.Count < 8)
                        {
                            OnPacketReceivingError?.Invoke();
                            break;
                        }

                        Packet_v2 _packet2 = new Packet_v2();
                        // Each byte lands in its own 8-bit position, so the additions act as OR.
                        // For example, A0 00 00 00 gives Command 0xA0.
                        _packet2.Command = _inputData[1];
                        _packet2.Command += (uint)(_inputData[2] << 8);
                        _packet2.Command += (uint)(_inputData[3] << 16);
                        _packet2.Command += (uint)(_inputData[4] << 24);

                        _packet2.DataIdentificator = _inputData[5];
                        _packet2.DataIdentificator += (ushort)(_inputData[6] << 8);
                        _packet2.ErrorCode = _inputData[7];

                        for (int i = 8; i < _inputData.Count; i++)
                        {
                            _packet2.Data.Add(_inputData[i]);
                        }

                        OnPacketReceived?.Invoke(_packet2);
                        break;

                    case (byte)ProtocolType.protocol_v3:
                        if (_inputData.Count < 9)
                        {
                            OnPacketReceivingError?.Invoke();
                            break;
                        }

                        Packet_v3 _packet3 = new Packet_v3();
                        // Version 3 reads Target first, so each later field sits one index above
                        // its version 2 position.
                        _packet3.Target = _inputData[1];
                        _packet3.Command = _inputData[2];
                        _packet3.Command += (uint)(_inputData[3] << 8);
                        _packet3.Command += (uint)(_inputData[4] << 16);
                        _packet3.Command += (uint)(_inputData[5] << 24);

                        _packet3.DataIdentificator = _inputData[6];
                        _packet3.DataIdentificator += (ushort)(_inputData[7] << 8);
                        _packet3.ErrorCode = _inputData[8];

                        for (int i = 9; i < _inputData.Count; i++)
                        {
                            _packet3.Data.Add(_inputData[i]);
                        }

                        OnPacketReceived?.Invoke(_packet3);
                        break;

                    default:
                        OnNotSupportedProtocolDetected?.Invoke();
                        break;
                }
            }
            else
            {
                OnPacketReceivingError?.Invoke();
            }
        }
    }
}
