using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using System;
using System.Collections.Generic;
using System.Net;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.UDPmultiConnection
{
    /// <summary>
    /// This class is able to open multiple interface connection per one port in order to serve multiple virtual ports for each interface
    /// </summary>
    public class Eth_MultiDPSTPoverUDP
    {
        /// <summary>
        /// Event for receiving UDP data, forwards eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived and hides it from external access
        /// </summary>
        public event DlgOn_DPSTPoverUDPDataReceived On_DPSTPoverUDPDataReceived;
        /// <summary>
        /// low level DPSTP over UDP class
        /// </summary>
        private Eth_DPSTPoverUDP eth_DPSTPoverUDP;
        /// <summary>
        /// device finder by which is created available devices
        /// </summary>
        private Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder;
        /// <summary>
        /// object for lock OpenedInterfacesList list
        /// </summary>
        private object OpenedInterfacesList_Lock = new object();
        /// <summary>
        /// opened interfaces list
        /// </summary>
        private List<MultiEthUDP_APIpacketInterface> OpenedInterfacesList;
        /// <summary>
        /// start port number for scan available port
        /// </summary>
        public int StartPort = 10000;
        /// <summary>
        /// opened devices list
        /// </summary>
        private List<Device_MultiEthernetUDP> OpenedDevicesList;
        /// <summary>
        /// actually opened port by opened interface
        /// </summary>
        private int ActuallyConnectedPort;


        /// <summary>
        /// One shared socket serves many child interfaces; every received datagram is forwarded to
        /// all opened children, each filtering on its own.
        /// </summary>
        public Eth_MultiDPSTPoverUDP(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            OpenedInterfacesList = new List<MultiEthUDP_APIpacketInterface>();
            OpenedDevicesList = new List<Device_MultiEthernetUDP>();
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;
        }

        public MultiEthUDP_APIpacketInterface CreateChildInterface()
        {
            return new MultiEthUDP_APIpacketInterface(this);
        }

        // This function allows changing deviceFinder only when no interface is opened
        public ErrorCode ChangeDeviceFinder(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            // The finder can only be swapped while no child is open, so open devices always come
            // from the current finder.
            lock (OpenedInterfacesList_Lock)
            {
                if (OpenedInterfacesList.Count > 0)
                    return ErrorCode.ErrOpened;

                this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;
                return ErrorCode.ERR_OK;
            }
        }
        
        public List<Eth_DeviceInfoBase> GetDevices()
        {
            lock (OpenedInterfacesList_Lock)
            {
                if (eth_DPSTPdeviceFinder == null)
                    return new List<Eth_DeviceInfoBase>();

                return eth_DPSTPdeviceFinder.GetAvailableDevices();
            }
        }

        public ErrorCode Open(MultiEthUDP_APIpacketInterface iface, Device_MultiEthernetUDP ethdevice)
        {
            // check input arguments
            if (iface == null || ethdevice == null)
            {
                // Null arguments are reported as ErrInternalFailed, not ErrInvalidParameter.
                return ErrorCode.ErrInternalFailed;
            }
            lock (OpenedInterfacesList_Lock)
            {

                // check if interface already opened
                bool isAlreadyOpened = false;
                // Interfaces and devices are kept in two parallel lists, same index for the same
                // pair; Close relies on this.
                foreach (var openedIface in OpenedInterfacesList)
                {
                    if(iface.Equals(openedIface))
                    {
                        isAlreadyOpened = true;
                        break;
                    }
                }
                // check if device is in list of opened device, we dont want to allow to open multiple interfaces with the same device
                foreach (var openedDevice in OpenedDevicesList)
                {
                    // The same remote IP, port and local IP may not be opened by two children at
                    // once.
                    if (ethdevice.EqualsCommunicationTargetIpPortLocIP(openedDevice))
                        return ErrorCode.ErrOpened;
                }


                // When the shared socket is already open, the new child just joins it; the local
                // adapter check and port selection are skipped.
                if (OpenedInterfacesList.Count > 0)
                {
                    // udp DPSTP already opened

                    // check if this interface is already opened
                    if (isAlreadyOpened == false)
                    {
                        // Add to opened list
                        On_DPSTPoverUDPDataReceived += iface.OnDPSTPoverUDPDataReceived; //register event
                        // Every child shares one local port, so the device gets the port already
                        // in use.
                        ethdevice.LocalPort = ActuallyConnectedPort; // set match port as is on opened device
                        OpenedInterfacesList.Add(iface);
                        OpenedDevicesList.Add(ethdevice);
                        return ErrorCode.ERR_OK;
                    }
                    else
                    {
                        // Alredy opened in list, no need to do again
                        return ErrorCode.ErrOpened;
                    }
                }
                else
                {
                    // no connection is opened yet
                    if (isAlreadyOpened == false)
                    {

                        // Get all IP address
                        List<IPAddress> localIPs = Utils.NetworkingUtils.GetLocalIPv4();
                        localIPs.Add(IPAddress.Parse("127.0.0.1")); // add also local host
                        // check if interface selected device has the same local IP that desire device
                        bool isIPav = false;
                        foreach (IPAddress ip in localIPs)
                        {
                            if (ip.Equals(ethdevice.IPaddressLocalNetworkAdapter))
                            { isIPav = true; break; }
                        }
                        if (isIPav == false)
                        {
                            return ErrorCode.ErrNotAvailable;
                        }
                        // select some local available port
                        int localPort = Eth_DPSTPoverUDP.GetAvailablePort(StartPort);
                        if (localPort == 0)
                        {
                            return ErrorCode.ErrInternalFailed;
                        }
                        ethdevice.LocalPort = localPort;
                        // The port is kept for later children even before Open succeeds; it is
                        // reset to 0 when the last child closes.
                        ActuallyConnectedPort = localPort;
                        if (eth_DPSTPoverUDP.Open(ethdevice.IPaddressLocalNetworkAdapter, ethdevice.LocalPort))
                        {
                            // Add to opened list
                            On_DPSTPoverUDPDataReceived += iface.OnDPSTPoverUDPDataReceived; //register event
                            OpenedInterfacesList.Add(iface);
                            OpenedDevicesList.Add(ethdevice);
                            return ErrorCode.ERR_OK;
                        }
                        else
                        {
                            // couldnt open UDP client
                            return ErrorCode.ErrInternalFailed;
                        }
                    }
                    else
                    {
                        // interface is already in list of opened interfaces
                        return ErrorCode.ErrOpened;
                    }
                }
            }
        }

        public void Close(MultiEthUDP_APIpacketInterface iface)
        {
            lock (OpenedInterfacesList_Lock)
            {
                // check if interface is in list of opened interfaces
                bool isAlreadyOpened = false;
                // The found index is used for both lists, which stay paired because Open adds to
                // both together.
                int i = 0;
                foreach (var openedIface in OpenedInterfacesList)
                {
                    if (iface.Equals(openedIface))
                    {
                        isAlreadyOpened = true;
                        break;
                    }
                    i++;
                }
                // if interface in opened list, remove it
                if (isAlreadyOpened)
                {
                    On_DPSTPoverUDPDataReceived -= iface.OnDPSTPoverUDPDataReceived; //deregister event
                    OpenedInterfacesList.RemoveAt(i);
                    OpenedDevicesList.RemoveAt(i);
                }
                // if no one others interface opened specific UDP connection, close port
                if(OpenedInterfacesList.Count == 0)
                {
                    ActuallyConnectedPort = 0;
                    eth_DPSTPoverUDP.Close();
                }
            }
        }

        public void CloseAll()
        {
            lock (OpenedInterfacesList_Lock)
            {
                // Clearing the event drops every child's handler at once, so no child receives
                // data after CloseAll.
                On_DPSTPoverUDPDataReceived = null;
                OpenedInterfacesList.Clear();
                OpenedDevicesList.Clear();
                eth_DPSTPoverUDP.Close();
                ActuallyConnectedPort = 0;
            }
        }

        public bool IsOpen()
        {
            // Reads the count without the lock, so the result may be stale while another thread
            // opens or closes.
            if (OpenedInterfacesList.Count > 0)
                return true;
            else
                return false;
        }

        public bool IsInterfaceOpen(MultiEthUDP_APIpacketInterface iface)
        {
            // check input arguments
            if (iface == null)
            {
                return false;
            }
            lock (OpenedInterfacesList_Lock)
            {
                // check if interface is in list of opened interfaces
                foreach (var openedIface in OpenedInterfacesList)
                {
                    // interface is in list
                    if (iface.Equals(openedIface))
                        return true;
                }
                // interface is NOT in list
                return false;
            }
        }

        /// <summary>
        /// return number of connected interfaces with this UDP port
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfConnectedInterfaces()
        {
            lock (OpenedInterfacesList_Lock)
            {
                return OpenedInterfacesList.Count;
            }
        }

        public bool Send(IPAddress targetIP, int targetPort, byte[] data, int MaxUDPDataPayload)
        {
            return eth_DPSTPoverUDP.Send(targetIP, targetPort, data, MaxUDPDataPayload);
        }

        private void Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived(ReceivedDataQueueItem receivedData)
        {
            // call all opened interfaces receiving event
            On_DPSTPoverUDPDataReceived?.Invoke(receivedData);
        }

        ~Eth_MultiDPSTPoverUDP()
        {
            // Exceptions are swallowed because a finalizer must not throw; objects it touches may
            // already have been finalized.
            try { CloseAll(); }
            catch { }
        }

    }
}
