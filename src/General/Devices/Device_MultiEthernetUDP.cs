/*
 * Describes a UDP device with the same address, port, payload and timeout fields as
 * Device_EthernetUDP. Equals and GetHashCode cover the base fields plus remote and local
 * addresses, both ports and FWstate. EqualsCommunicationTargetIpPortLocIP is a narrower match on
 * the route alone.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using System.Net;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// UDP device descriptor.
    /// </summary>
    public class Device_MultiEthernetUDP : DeviceBase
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
                if (obj is Device_MultiEthernetUDP)
                {
                    // A null IPaddress or IPaddressLocalNetworkAdapter on the other object throws
                    // inside the chain, and the catch returns false.
                    return base.Equals(obj) &&
                        ((Device_MultiEthernetUDP)obj).IPaddress.Equals(IPaddress) &&
                        ((Device_MultiEthernetUDP)obj).Port == Port &&
                        ((Device_MultiEthernetUDP)obj).IPaddressLocalNetworkAdapter.Equals(IPaddressLocalNetworkAdapter) &&
                        ((Device_MultiEthernetUDP)obj).LocalPort == LocalPort &&
                        ((Device_MultiEthernetUDP)obj).FWstate == FWstate;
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
        /// Matches on remote address, remote port and local adapter address only. Name,
        /// Identificator, ProtocolType, LocalPort and FWstate are ignored. Two descriptors that
        /// differ only in local port or firmware state therefore match here, while Equals rejects
        /// them.
        /// </summary>
        public bool EqualsCommunicationTargetIpPortLocIP(object obj)
        {
            try
            {
                if (obj is Device_MultiEthernetUDP)
                {
                    return ((Device_MultiEthernetUDP)obj).IPaddress.Equals(IPaddress) &&
                        ((Device_MultiEthernetUDP)obj).Port == Port &&
                        ((Device_MultiEthernetUDP)obj).IPaddressLocalNetworkAdapter.Equals(IPaddressLocalNetworkAdapter);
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
            int hashCode = 368658092;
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
