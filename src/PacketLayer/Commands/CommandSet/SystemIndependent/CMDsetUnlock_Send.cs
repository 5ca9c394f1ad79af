/*
 * Builds the unlock request payload from two strings, written by PutVariable.PutString into widths
 * of 16 and 8.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Utils.Variables;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public class CMDsetUnlock_Send : APIcommandPacket.SendDataInterface
    {

        public string ProtocolIdentifier = "";
        public string CMDsetRevision = "";
        /// <summary>
        /// Creates packet to send (get data from class variables)
        /// </summary>
        /// <returns></returns>
        public List<byte> CodePacket()
        {
            List<byte> Data = new List<byte>();
            PutVariable.PutString(ref Data, ProtocolIdentifier, 16);
            // Written second, so the revision field follows the identifier; swapping the two calls
            // changes the byte layout.
            PutVariable.PutString(ref Data, CMDsetRevision, 8);
            return Data;
        }
    }
}
