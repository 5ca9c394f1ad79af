/*
 * Describes a device reached over TCP by target address and port, with keep-alive settings and a
 * firmware state. Equality adds the address, the port and FWstate to the base fields. The
 * keep-alive fields take no part in equality or hashing.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using System.Net;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// TCP/IP device descriptor.
    /// </summary>
    public class Device_EthernetTCP : DeviceBase
    {
        public IPAddress TargetIPaddress;
        public int TargetPort;

        /// <summary>
        /// Keep alive interval.
        /// </summary>
        public uint KeepAliveInterval;

        /// <summary>
        /// Determine if Keep Alive is to be enabled or disabled.
        /// </summary>
        public bool KeepAliveIntervalUse;


        public FWstate_t FWstate;

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is Device_EthernetTCP)
                {
                    // TargetIPaddress is dereferenced on the other object. If it is null, the call
                    // throws and the catch returns false, even against an object holding the same
                    // null address.
                    return base.Equals(obj) && ((Device_EthernetTCP)obj).TargetIPaddress.Equals(TargetIPaddress) && ((Device_EthernetTCP)obj).TargetPort == TargetPort && ((Device_EthernetTCP)obj).FWstate == FWstate;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// FWstate is compared but not hashed, which keeps equal objects on equal hashes because
        /// they agree on every hashed field.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1407026930;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<IPAddress>.Default.GetHashCode(TargetIPaddress);
            hashCode = hashCode * -1521134295 + TargetPort.GetHashCode();
            return hashCode;
        }
    }
}
