using System.Collections.Generic;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    /// <summary>
    /// Request for Reset_PowerOFF. It sends the target state as one byte.
    /// </summary>
    public class Reset_PowerOFF_Send : APIcommandPacket.SendDataInterface
    {
        /// <summary>
        /// State to change device into
        /// application = regular application mode
        /// bootloader = device will perform software reset to Bootloader mode
        /// off = device will power off
        /// </summary>
        public Reset_PowerOFFstate State;

        public Reset_PowerOFF_Send()
        {
            // The default state is application, so a request built without setting State sends the
            // application value.
            State = Reset_PowerOFFstate.application;
        }

        /// <summary>
        /// Creates packet to send (get data from class variables)
        /// </summary>
        /// <returns></returns>
        public List<byte> CodePacket()
        {
            // The state is sent as a single byte.
            return new List<byte>() { (byte)State };
        }
    }
}
