/*
 * Describes a device reached over UDP: remote address and port, local adapter address and port,
 * payload size, activity-timeout settings and a firmware state. Equals adds the remote address and
 * port, the local adapter address, the local port and FWstate to the base fields. GetHashCode
 * mixes in the same set. Payload size and the activity-timeout fields are ignored by both.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using System.Net;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// UDP device descriptor.
    /// </summary>
    public class Device_EthernetUDP : DeviceBase
    {
        public IPAddress IPaddress; 
        public int Port;
        public IPAddress IPaddressLocalNetworkAdapter;
        public int LocalPort;
        public uint MaxDataPayloadInOneUDPpacket;
        public uint ActivityRequestPeriodTimeout;
        public bool ActivityRequestPeriodTimeoutUse;
        public FWstate_t FWstate;

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is Device_EthernetUDP)
                {
                    // Both IPAddress fields are read from the other object. A null there throws,
                    // and the catch yields false. A null on this object's side simply compares
                    // unequal to a set address.
                    return base.Equals(obj) && 
                        ((Device_EthernetUDP)obj).IPaddress.Equals(IPaddress) && 
                        ((Device_EthernetUDP)obj).Port == Port && 
                        ((Device_EthernetUDP)obj).IPaddressLocalNetworkAdapter.Equals(IPaddressLocalNetworkAdapter) && 
                        ((Device_EthernetUDP)obj).LocalPort == LocalPort && 
                        ((Device_EthernetUDP)obj).FWstate == FWstate;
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
        /// Hashes the fields Equals compares, so equal devices share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -260023048;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<IPAddress>.Default.GetHashCode(IPaddress);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<IPAddress>.Default.GetHashCode(IPaddressLocalNetworkAdapter);
            hashCode = hashCode * -1521134295 + LocalPort.GetHashCode();
            hashCode = hashCode * -1521134295 + FWstate.GetHashCode();
            return hashCode;
        }
    }
}
