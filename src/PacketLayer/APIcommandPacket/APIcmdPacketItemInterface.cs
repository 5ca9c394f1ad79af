using System.Collections.Generic;
using CommunicationLibrary.Communication.General;

// interface "ReceiveDataInterface" and "SendDataInterface" must be implemented in all APIcommandPackets
namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket
{
    /// <summary>
    /// Filled by decoding a received payload; Error keeps the outcome.
    /// </summary>
    public interface ReceiveDataInterface
    {
        ErrorCode Error { get; set; }
        void DecodePacket(List<byte> data);
    }

    public interface SendDataInterface
    {
        /// <summary>
        /// Returns the payload bytes to send for this command.
        /// </summary>
        List<byte> CodePacket();
    }
}
