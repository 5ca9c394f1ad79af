using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace CommunicationLibrary.Communication.Utils
{
    public static class NetworkingUtils
    {

        /** Get a broadcast address by using the ip address and the subnetmask.
         *  
         *  @param myIPAddress Ip address of local device.
         *  @param subnetMask Subnet mask of local device.
         *  
         *  @return IPAddress of the broadcast.
         *  */
        public static IPAddress GetBroadcast(IPAddress myIPAddress, IPAddress subnetMask)
        {
            Int32 ipAddress = BitConverter.ToInt32(myIPAddress.GetAddressBytes(), 0);
            Int32 ipSubmaskAddress = BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0);
            return new IPAddress(BitConverter.GetBytes(ipAddress | ~ipSubmaskAddress));
        }


        /** Get a broadcast address by using the ip address.
         *  
         *  @param myIPAddress Ip address of local device.
         *  
         *  @return IPAddress of the broadcast.
         *  */
        public static IPAddress GetBroadcast(IPAddress myIPAddress)
        {
            IPAddress subnetMask = NetworkingUtils.GetSubnetMask(myIPAddress);

            // Null when no local adapter holds this exact address.
            if (subnetMask == null)
                return null;

            Int32 ipAddress = BitConverter.ToInt32(myIPAddress.GetAddressBytes(), 0);
            Int32 ipSubmaskAddress = BitConverter.ToInt32(subnetMask.GetAddressBytes(), 0);
            return new IPAddress(BitConverter.GetBytes(ipAddress | ~ipSubmaskAddress));
        }


        /** Get the subnetmask of the address.
         *  
         *  @param address Ip address of local device.
         *  
         *  @return IPAddress of the subnet mask.
         *  */
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            // The first IPv4 unicast entry equal to the address decides. Addresses of other
            // families are skipped.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            return null;
        }


        /** Get a all ipv4 addresses.
         *  
         *  @return Return a list of ipv4 addresses.
         *  */
        public static List<IPAddress> GetLocalIPv4()
        {
            List<IPAddress> LocalIPs = new List<IPAddress>();
            // Only addresses that the host name resolves to are returned, not every adapter
            // address.
            IPAddress[] ipv4Addresses = Array.FindAll(Dns.GetHostAddresses(Dns.GetHostName()), a => a.AddressFamily == AddressFamily.InterNetwork);

            foreach (IPAddress ip in ipv4Addresses)
            {
                if (ip.AddressFamily.ToString() == ProtocolFamily.InterNetwork.ToString())
                    LocalIPs.Add(ip);
            }

            return LocalIPs;
        }


        /** Get a available port number in the system.
         *  
         *  @param startingPort Starting port to be considered.
         *  
         *  @return Port number.
         *  */
        private static object GetAvailablePortLock = new object();
        /// <summary>
        /// Returns the lowest port at or above startingPort that is not used by an active TCP
        /// connection, a TCP listener or a UDP listener. The port is only checked, not reserved.
        /// </summary>
        public static int GetAvailablePort(int startingPort)
        {
            // The lock only orders callers inside this process.
            lock (GetAvailablePortLock)
            {
                List<int> portArray = new List<int>();

                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

                TcpConnectionInformation[] connections = properties.GetActiveTcpConnections();
                portArray.AddRange(from n in connections
                                   where n.LocalEndPoint.Port >= startingPort
                                   select n.LocalEndPoint.Port);

                IPEndPoint[] endPoints = properties.GetActiveTcpListeners();
                portArray.AddRange(from n in endPoints
                                   where n.Port >= startingPort
                                   select n.Port);

                endPoints = properties.GetActiveUdpListeners();
                portArray.AddRange(from n in endPoints
                                   where n.Port >= startingPort
                                   select n.Port);

                portArray.Sort();

                // The bound is exclusive, so 65535 is never returned. 0 means no free port was
                // found in range.
                for (int i = startingPort; i < UInt16.MaxValue; i++)
                    if (!portArray.Contains(i))
                        return i;

                return 0;
            }
        }
    }
}
