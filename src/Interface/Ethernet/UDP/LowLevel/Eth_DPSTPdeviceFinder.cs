/*
 * Discovers devices on the local network over UDP by broadcasting a one-byte find request every
 * FindInterval_ms and collecting the replies. StartDeviceFinding opens a discovery-type
 * Eth_DPSTPoverUDP link on a free local port, sends one request at once and starts a timer that
 * repeats it. Replies arrive on that link's receiving thread, are parsed into device records and
 * merged into FoundEthDevices under FoundEthDevicesLock. Every request first ages the known
 * devices, so ones that stop answering are dropped. Both events receive a fresh cloned snapshot
 * rather than the live list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Timers;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.Utils;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public class Eth_DPSTPdeviceFinder
    {
        /// <summary>
        /// Sends a request at once and restarts the timer, so the next periodic request comes a
        /// full interval after this one.
        /// </summary>
        public void SendFindDevicesRequestNow()
        {
            if (FindRequestTimer != null)
            {
                FindRequestTimer.Stop();
            }
            SendFindDevicesRequest();
            if (FindRequestTimer != null)
            {
                FindRequestTimer.Start();
            }
        }
        public const int DefaultFindInterval_ms = 3000;
        /// <summary>
        /// First port GetAvailablePort tries when StartDeviceFinding picks the local port.
        /// </summary>
        public int StartPort = 10000;
        private Timer FindRequestTimer = new Timer();
        public int TargetPort = 50000;
        /// <summary>
        /// Overwritten by StartDeviceFinding with the broadcast address of the chosen local
        /// interface.
        /// </summary>
        public IPAddress TargetIPAddress = IPAddress.Broadcast;
        public IPAddress localIP = IPAddress.Any;
        /// <summary>
        /// Guards FoundEthDevices, which both the timer thread and the receiving thread change.
        /// </summary>
        private object FoundEthDevicesLock = new object();
        private List<Eth_DeviceInfoBase> FoundEthDevices = new List<Eth_DeviceInfoBase>();
        /// <summary>
        /// A device is removed once its miss count goes above this value.
        /// </summary>
        public int MaxNotResponseCount = 3;



        private Eth_DPSTPoverUDP eth_DPSTPoverUDP;
        /// <summary>
        /// Set only by a successful StartDeviceFinding; it is passed to FromBinary as the local
        /// endpoint of each reply.
        /// </summary>
        public int localPort;
        private bool DeviceFinderRun;
        public DeviceFilter deviceFilter;

        /// <summary>
        /// Sets or gets the device find request senting interval, in milliseconds.
        /// </summary>
        public int FindInterval_ms { get; set; }

        /// <summary>
        /// Event thrown when new device is found.
        /// </summary>
        public event DlgOnNewDeviceDetected OnNewDeviceDetected;

        /// <summary>
        /// Event thrown when device stop responding cyclic find request.
        /// </summary>
        public event DlgOnDeviceRemoved OnDeviceRemoved;

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="Eth_DPSTPdeviceFinder"/>. Uses the default find interval <see cref="DefaultFindInterval_ms"/> without <see cref="DeviceFilter"/>.
        /// </summary>
        public Eth_DPSTPdeviceFinder()
        {
            // Every constructor wires the link the same way: discovery protocol type, then the
            // reply handler.
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.DPSTP_EthernetProtocolType = (byte)DPSTP_UDP_EthernetProtocolTypes.DiscoveryOverDPSTPprotocol;
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            // Read only when StartDeviceFinding sets the timer interval, so changing
            // FindInterval_ms later takes effect only on the next start.
            FindInterval_ms = DefaultFindInterval_ms;
        }

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="Eth_DPSTPdeviceFinder"/>. Uses the default find interval <see cref="DefaultFindInterval_ms"/> with <see cref="DeviceFilter"/>.
        /// </summary>
        /// <param name="deviceFilter"></param>
        public Eth_DPSTPdeviceFinder(DeviceFilter deviceFilter)
        {
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.DPSTP_EthernetProtocolType = (byte)DPSTP_UDP_EthernetProtocolTypes.DiscoveryOverDPSTPprotocol;
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            FindInterval_ms = DefaultFindInterval_ms;
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="Eth_DPSTPdeviceFinder"/>. Uses the specific find interval <see cref="FindInterval_ms"/> without <see cref="DeviceFilter"/>
        /// </summary>
        /// <param name="findInterval_ms"></param>
        public Eth_DPSTPdeviceFinder(int findInterval_ms)
        {
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.DPSTP_EthernetProtocolType = (byte)DPSTP_UDP_EthernetProtocolTypes.DiscoveryOverDPSTPprotocol;
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            FindInterval_ms = findInterval_ms;
        }

        /// <summary>
        /// <code>Constructor</code> - creates an instance of <see cref="Eth_DPSTPdeviceFinder"/>. Uses the specific find interval <see cref="FindInterval_ms"/> with <see cref="DeviceFilter"/>.
        /// </summary>
        /// <param name="findInterval_ms"></param>
        /// <param name="deviceFilter"></param>
        public Eth_DPSTPdeviceFinder(int findInterval_ms, DeviceFilter deviceFilter)
        {
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.DPSTP_EthernetProtocolType = (byte)DPSTP_UDP_EthernetProtocolTypes.DiscoveryOverDPSTPprotocol;
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            FindInterval_ms = findInterval_ms;
            this.deviceFilter = deviceFilter;
        }

        /// <summary>
        /// Starts devices finding mechanism. Sends find requests cyclicly to particular network and catches all devices which response on these requests.
        /// </summary>
        /// <param name="localIP"></param>
        /// <returns></returns>
        public bool StartDeviceFinding(IPAddress localIP)
        {
            if (localIP == null)
            {
                return false;
            }

            if (DeviceFinderRun)
            {
                return false;
            }

            // This local variable shadows the field, which is assigned only after Open succeeds; 0
            // means no free port was found.
            int localPort = Eth_DPSTPoverUDP.GetAvailablePort(StartPort);
            if (localPort == 0)
            {
                return false;
            }

            TargetIPAddress = Communication.Utils.NetworkingUtils.GetBroadcast(localIP);
            if (TargetIPAddress == null)
            {
                return false;
            }

            // Open also starts the link's cleaner timer and its receiving thread, which raises the
            // reply event.
            bool openResult = eth_DPSTPoverUDP.Open(localIP, localPort);
            if (openResult)
            {
                this.localIP = localIP;
                this.localPort = localPort;
                DeviceFinderRun = true;

                // The first request goes out at once instead of after the first interval.
                SendFindDevicesRequest();
                // Subscribed here and removed in StopDeviceFinding, so a stop-start cycle does not
                // add a second handler.
                FindRequestTimer.Elapsed += FindRequestTimer_Elapsed;
                FindRequestTimer.AutoReset = true;
                FindRequestTimer.Interval = FindInterval_ms;
                FindRequestTimer.Start();
                FindRequestTimer.Enabled = true;
                return openResult;
            }
            else
            {
                this.localIP = IPAddress.Any;
                this.localPort = 0;
                return openResult;
            }
        }

        /// <summary>
        /// Stops the device finding mechanism.
        /// </summary>
        public void StopDeviceFinding()
        {
            if (!DeviceFinderRun)
            {
                return;
            }

            // FoundEthDevices is not cleared here, so GetAvailableDevices still returns the last
            // known devices after a stop.
            eth_DPSTPoverUDP.Close();
            FindRequestTimer.Stop();
            FindRequestTimer.Elapsed -= FindRequestTimer_Elapsed;
            FindRequestTimer.Enabled = false;
            localIP = IPAddress.Any;
            DeviceFinderRun = false;
        }

        /// <summary>
        /// Returns same filtered list of all found devices.
        /// </summary>
        /// <returns></returns>
        public List<Eth_DeviceInfoBase> GetAvailableDevices()
        {
            // A new list of clones is returned, so callers can change it without touching the
            // tracked list.
            List<Eth_DeviceInfoBase> devices = new List<Eth_DeviceInfoBase>();
            lock (FoundEthDevicesLock)
            {
                foreach (var item in FoundEthDevices)
                {
                    devices.Add(item.Clone());
                }
            }
            return devices;
        }

        private void FindRequestTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Pausing the timer keeps a slow send from overlapping the next Elapsed, which a
            // System.Timers.Timer can raise on another thread pool thread.
            FindRequestTimer.Stop();
            SendFindDevicesRequest();
            FindRequestTimer.Start();
        }

        private void SendFindDevicesRequest()
        {
            // Ages every known device before the request goes out; a reply resets the count to 0.
            // With MaxNotResponseCount 3, counts go 1, 2, 3 on the next three requests after the
            // last reply, and the fourth request raises the count to 4 and removes the device,
            // which is about 12 s at the 3000 ms default.
            bool anyWasRemoved = false;
            lock (FoundEthDevicesLock)
            {
                // Counts down so RemoveAt does not shift entries that are still to be visited.
                for (int i = FoundEthDevices.Count; i > 0; i--)
                {
                    int index = i - 1;
                    FoundEthDevices[index].NotResponseCount++;
                    if (FoundEthDevices[index].NotResponseCount > MaxNotResponseCount)
                    {
                        FoundEthDevices.RemoveAt(index);
                        anyWasRemoved = true;
                    }
                }
            }
            if (anyWasRemoved)
            {
                // Raised outside the lock with a fresh snapshot of the remaining devices.
                OnDeviceRemoved?.Invoke(GetAvailableDevices());
            }
            // The payload is the filter as a single byte, which fits in one datagram; the bool
            // returned by Send is ignored.
            eth_DPSTPoverUDP.Send(TargetIPAddress, TargetPort, new byte[] { (byte)deviceFilter }, Eth_DPSTPoverUDP.DPSTPdefaultMaxDataPayload);
        }

        /// <summary>
        /// Runs on the link's receiving thread, once per reassembled reply.
        /// </summary>
        private void Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived(ReceivedDataQueueItem receivedData)
        {
            bool newDevicesAdded = false;
            Eth_DeviceInfoOptionGet responseFindData = new Eth_DeviceInfoOptionGet();
            List<Eth_DeviceInfoBase> newDevices = null;

            // The timer is paused while parsing; restarting it resets the countdown, so each reply
            // pushes the next periodic request a full interval later.
            if (FindRequestTimer != null)
            {
                FindRequestTimer.Stop();
            }
            // Parses the reply, given its sender and this finder's local endpoint, into
            // newDevices, and returns false when parsing fails.
            bool parseResult = responseFindData.FromBinary(receivedData.endPoint, new IPEndPoint(localIP, localPort), receivedData.data, out newDevices);
            if (FindRequestTimer != null)
            {
                FindRequestTimer.Start();
            }

            if (parseResult)
            {
                lock (FoundEthDevicesLock)
                {
                    foreach (Eth_DeviceInfoBase newDevice in newDevices)
                    {
                        bool exist = false;
                        // There is no break, so every stored entry that Equals the reported device
                        // gets its miss count reset.
                        foreach (var item in FoundEthDevices)
                        {
                            if (newDevice.Equals(item))
                            {
                                exist = true;
                                item.NotResponseCount = 0;
                            }
                        }
                        // Each of the reply's devices is added unless it is already known; a
                        // known one only gets its miss count reset.
                        if (!exist)
                        {
                            FoundEthDevices.Add(newDevice);
                            newDevicesAdded = true;
                        }
                    }
                }
            }
            if (newDevicesAdded)
            {
                // Raised only when at least one device was added, with a full snapshot and not
                // just the new ones.
                OnNewDeviceDetected?.Invoke(GetAvailableDevices());
            }
        }
    }
}
