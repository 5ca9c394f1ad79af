/*
 * Connects to one device over a single UDP socket. Received bytes pass through a packet receiver
 * and are translated into API packets, which are raised through OnDataPacketReceived; outgoing API
 * packets are sent as UDP data to the target device's address and port. Open checks that the
 * device's local adapter address belongs to this machine or to loopback, binds a free local port,
 * optionally starts a keep-alive timer and fetches the device descriptor before raising OnOpen.
 * The keep-alive timer is one-shot: each time it elapses it sends up to three status commands,
 * then either re-arms itself or calls Close. GetDevices converts the current list from the device
 * finder into Device_EthernetUDP entries that belong to this interface.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Timers;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP
{
    public class EthUDP_APIpacketInterface : APIpacketInterface_Base<Device_EthernetUDP>, ICommInterface
    {
        /// <summary>
        /// Socket wrapper shared by Open, Close, IsOpen and SendPacket; the constructor subscribes
        /// to its received-data event once, so opening and closing never re-register it.
        /// </summary>
        private Eth_DPSTPoverUDP eth_DPSTPoverUDP;

        /// <summary>
        /// Guards replacement of the finder so that GetDevices never enumerates one finder while
        /// another is being assigned.
        /// </summary>
        private object eth_DPSTPdeviceFinder_Lock = new object();
        public Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder;
        /// <summary>
        /// First port tried by GetAvailablePort when Open binds; a result of 0 makes Open fail with
        /// ErrInternalFailed.
        /// </summary>
        public int StartPort = 10000; //start port number for scan available port
        /// <summary>
        /// Reassembles raw received bytes into packets and raises OnPacketReceived, which this
        /// class translates into API packets.
        /// </summary>
        private PacketReceiver packetReceiverHandle;
        
        /// <summary>
        /// object for lock _onDataPacketReceived de/register event handler
        /// </summary>
        private object _OnDataPacketReceivedLock = new object();
        /// <summary>
        /// Event of received data packet of main target or any program running on any inter-processor communication subordinated target
        /// </summary>
        private event DlgOnDataPacketReceived _OnDataPacketReceived;
        public event DlgOnDataPacketReceived OnDataPacketReceived
        {
            add
            {
                lock (_OnDataPacketReceivedLock)
                {
                    // A delegate already in the invocation list (same target and method) is not
                    // added again, so double subscription still gives one call per packet; remove
                    // has no such check.
                    if (_OnDataPacketReceived == null || (!_OnDataPacketReceived.GetInvocationList().Contains(value)))
                        _OnDataPacketReceived += value;
                }
            }
            remove
            {
                lock (_OnDataPacketReceivedLock)
                {
                    _OnDataPacketReceived -= value;
                }
            }
        }

        public event DlgOnClose OnClose;

        public event DlgOnOpen OnOpen;

        /// <summary>
        /// Null until Init_ConnectionKeepAliveTimer runs, and null again after Deinit; the methods
        /// that touch it rely on try/catch or ?. for the null case.
        /// </summary>
        private Timer ConnectionKeepAliveTimer;
        private object ConnectionKeepAliveTimerLock = new object();

        public EthUDP_APIpacketInterface(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            // The socket is only created here, not opened; Open binds it. The finder passed in may
            // be null, and GetDevices then returns an empty list.
            eth_DPSTPoverUDP = new Eth_DPSTPoverUDP();
            eth_DPSTPoverUDP.On_DPSTPoverUDPDataReceived += Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived;
            OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
            packetReceiverHandle = new PacketReceiver();
            packetReceiverHandle.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;

            this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;
        }

        // This function allows changing dynamically deviceFinder even when this interface is opened
        public void ChangeDeviceFinder(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            lock (eth_DPSTPdeviceFinder_Lock)
            {
                this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;
            }
        }

        private void Eth_DPSTPoverUDP_On_DPSTPoverUDPDataReceived(ReceivedDataQueueItem receivedData)
        {
            // The packet receiver gets an array copy of the queued data.
            packetReceiverHandle.ReceivingProcess(receivedData.data.ToArray());
        }

        private void PacketReceiverHandle_OnPacketReceived(object packet)
        {
            // data packet
            TranslateToAPIpacket(packet, this, out CommTarget commTarget, out API_packet aPIpacket);
            // Packets that cannot be translated into a target and an API packet are dropped
            // without notice.
            if (commTarget != null && aPIpacket != null)
            {
                // invoke OnDataPacketReceived event
                _OnDataPacketReceived?.Invoke(commTarget, aPIpacket);
            }
        }

        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            // With no subscriber, access is refused by default.
            if (OnOpeningAccessDeniedEvent == null)
                return ErrorCode.ERR_CMD_ACCESS_DENIED;
            else
                return OnOpeningAccessDeniedEvent.Invoke(target);
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        private object CloseLock = new object();

        public void Close()
        {
            eth_DPSTPoverUDP.Close();
            Deinit_ConnectionKeepAliveTimer();
            Device_EthernetUDP dev;
            // Taking and clearing the device under the lock means concurrent Close calls see it
            // only once, so OnClose is raised once for that device.
            lock (CloseLock)
            {
                dev = ActuallyConnectedDevice;
                ActuallyConnectedDevice = null;
            }
            if (dev != null)
                OnClose?.Invoke(dev);
        }

        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

        public List<DeviceBase> GetDevices()
        {
            lock (eth_DPSTPdeviceFinder_Lock)
            {
                // Create device list
                List<DeviceBase> devices = new List<DeviceBase>();
                // A missing finder yields an empty list rather than an exception.
                if (eth_DPSTPdeviceFinder == null ) return devices;
                List<Eth_DeviceInfoBase> udpDevices = eth_DPSTPdeviceFinder.GetAvailableDevices();

                foreach (Eth_DeviceInfoBase udpDevice in udpDevices)
                {
                    // Only DPSTP device-info entries are converted; other entries from the finder
                    // are skipped.
                    if (udpDevice is Eth_DeviceInfoUDP_DPSTP)
                    {
                        Eth_DeviceInfoUDP_DPSTP dev = (Eth_DeviceInfoUDP_DPSTP)udpDevice;

                        // convert DeviceInfo to Device
                        Device_EthernetUDP device = new Device_EthernetUDP();
                        // The identifier is the hex string of the device GUID bytes.
                        string device_id = Conversions.ConvertByteArrayToHexString(udpDevice.Guid);
                        device.ParentCommInterface = this;
                        device.Identificator = device_id;
                        device.IPaddress = dev.endPoint.Address;
                        device.Port = dev.Port;
                        device.Name = dev.Name;
                        device.IPaddressLocalNetworkAdapter = dev.LocalEndPoint.Address;
                        device.MaxDataPayloadInOneUDPpacket = dev.MaxUDPPacketSize;
                        device.FWstate = dev.FWstate;
                        device.ActivityRequestPeriodTimeout = dev.ActivityRequestPeriodTimeout;
                        device.ActivityRequestPeriodTimeoutUse = dev.ActivityRequestPeriodTimeoutUse;

                        devices.Add(device);
                    }
                }
                return devices;
            }
        }

        public List<CommTarget> GetTargets()
        {
            return BaseGetTargets(this);
        }
        
        public bool IsOpen()
        {
            return eth_DPSTPoverUDP.IsOpen();
        }

        private void Init_ConnectionKeepAliveTimer(UInt64 interval_ms)
        {
            lock(ConnectionKeepAliveTimerLock)
            {
                // If a timer already exists, a second call keeps it and ignores the new interval.
                if (ConnectionKeepAliveTimer == null)
                {
                    ConnectionKeepAliveTimer = new Timer();
                    ConnectionKeepAliveTimer.AutoReset = false;
                    ConnectionKeepAliveTimer.Elapsed += ConnectionKeepAliveTimer_Elapsed;
                    ConnectionKeepAliveTimer.Interval = interval_ms; // ms
                    ConnectionKeepAliveTimer.Enabled = true;
                    ConnectionKeepAliveTimer.Start();
                }
            }
        }

        private void Deinit_ConnectionKeepAliveTimer()
        {
            lock (ConnectionKeepAliveTimerLock)
            {
                // When the timer is already null (no keep-alive was started, or Close runs a
                // second time), Stop throws, and the catch turns this into a no-op.
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                    ConnectionKeepAliveTimer.Elapsed -= ConnectionKeepAliveTimer_Elapsed;
                    ConnectionKeepAliveTimer.Dispose();
                    ConnectionKeepAliveTimer = null;
                }
                catch { return; }
            }
        }
        /// <summary>
        /// Stop followed by Start restarts the countdown from the full interval; with no timer, the
        /// catch makes it a no-op.
        /// </summary>
        private void Reset_ConnectionKeepAliveTimer()
        {
            lock (ConnectionKeepAliveTimerLock)
            {
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                    ConnectionKeepAliveTimer.Start();
                }
                catch { return; }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The timer does not repeat, so it stays stopped while the
        /// pings below run and is started again only on success.
        /// </summary>
        private void ConnectionKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int MaxNumberOfFails = 3;
            int NumberOfFails = 0;
            lock (ConnectionKeepAliveTimerLock)
            {
                try
                {
                    // If Deinit has already nulled the timer, the exception returns here, so a
                    // closed connection is not pinged.
                    ConnectionKeepAliveTimer.Stop();
                }
                catch { return; }
            }

            int timeout = 500; // ms

            CommTarget target = new CommTarget();
            target.commInterface = this;
            target.Device = ActuallyConnectedDevice;
            target.TargetNumber = 0;
            // Uses the state of the first known target, or unknown when there is none.
            target.TargetState = GetTargets().FirstOrDefault()?.TargetState ?? TargetState_t.unknown;
            target.TargetType = TargetType_t.main;
            // Up to three attempts of 500 ms each, so an unresponsive device is closed after about
            // 1.5 s. ERR_CMD_NOT_EXIST counts as alive because the device still answered.
            for (int i = 0; i < MaxNumberOfFails; i++)
            {
                // Try to send keep connection alive command
                CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive> commandSync
                    = new CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnectionStatus);
                var resp = commandSync.SendSync(target, new AppConnectionStatus_Send(), timeout);
                if (resp.Error == ErrorCode.ERR_OK || resp.Error == ErrorCode.ERR_CMD_NOT_EXIST)
                {
                    // Device works
                    NumberOfFails = 0;
                    break;
                }
                else
                {
                    // Device not responding
                    NumberOfFails++;
                    continue;
                }
            }
            // After the loop, NumberOfFails is either 0 (a reply was received) or 3 (every attempt
            // failed).
            if (NumberOfFails >= MaxNumberOfFails)
            {
                // Device not responding
                Close();
            }
            else
            {
                // Everything is fine, start timer again
                lock (ConnectionKeepAliveTimerLock)
                {
                    try
                    {
                        // A concurrent Close may have nulled the timer, and the null-conditional
                        // then skips the restart.
                        ConnectionKeepAliveTimer?.Start();
                    }
                    catch { return; }
                }
            }

        }

        public ErrorCode Open(DeviceBase device)
        {
            // check input arguments
            if (device is Device_EthernetUDP devEthernetUDP)
            {
                // device already opened??
                if (ActuallyConnectedDevice != null)
                {
                    return ErrorCode.ErrOpened;
                }

                // Get all IP address
                List<IPAddress> localIPs = NetworkingUtils.GetLocalIPv4();
                // Adding loopback lets a device on the local host pass the adapter check below.
                localIPs.Add(IPAddress.Parse("127.0.0.1")); // add also local host

                // check if interface selected device has the same local IP that desire device
                bool isIPav = false;
                foreach (IPAddress ip in localIPs)
                {
                    if (ip.Equals(devEthernetUDP.IPaddressLocalNetworkAdapter))
                    { isIPav = true; break; }
                }
                if (!isIPav)
                {
                    return ErrorCode.ErrNotAvailable;
                }

                // select some local available port
                int localPort = Eth_DPSTPoverUDP.GetAvailablePort(StartPort);
                // 0 means no free port was found from StartPort upward.
                if (localPort == 0)
                {
                    return ErrorCode.ErrInternalFailed;
                }
                devEthernetUDP.LocalPort = localPort;

                if (eth_DPSTPoverUDP.Open(devEthernetUDP.IPaddressLocalNetworkAdapter, devEthernetUDP.LocalPort))
                {

                    // Start timer for connection keep alive
                    if (devEthernetUDP.ActivityRequestPeriodTimeoutUse)
                    {
                        // The timer fires before the device's own inactivity timeout; for example,
                        // a timeout of 1000 gives (1000*3)/4 = 750 ms.
                        UInt32 keepAliveInterval = (devEthernetUDP.ActivityRequestPeriodTimeout*3)/4; // interval must be smaller than the timeout value defined in device
                        Init_ConnectionKeepAliveTimer(keepAliveInterval);
                    }

                    // Get device info and try to set protocol type for this device
                    ErrorCode error = GetDeviceDescriptorAndSetProtocolType(this, devEthernetUDP);
                    // On failure, the socket is closed and the timer removed, so OnOpen is never
                    // raised for a device without a descriptor.
                    if (error != ErrorCode.ERR_OK)
                    {
                        // device closed or device descriptor not found
                        eth_DPSTPoverUDP.Close();
                        Deinit_ConnectionKeepAliveTimer();
                        return error;
                    }
                    // else continue

                    // Call On_Open event
                    OnOpen?.Invoke(devEthernetUDP);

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
                return ErrorCode.ErrInvalidParameter;
            }
        }

        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            // The bitstream is built first, and its error is returned before the socket state is
            // checked.
            ErrorCode retVal = CreatePacketBitstreamToSend(out byte[] udpPacket, target, packet, false);
            if (retVal == ErrorCode.ERR_OK)
            {
                // check if device is opened
                if (eth_DPSTPoverUDP.IsOpen() == false)
                    return ErrorCode.ErrClosed;
                // The target must carry a UDP device; its address and port select the destination.
                if (!(target.Device is Device_EthernetUDP dev))
                    return ErrorCode.ErrNullReference;
                // The length passed to Send is capped at the device maximum; for example, a
                // 1500-byte packet with a maximum of 1024 passes 1024, while a 200-byte packet
                // passes 200.
                int maxBytesInPayload = udpPacket.Length >= dev.MaxDataPayloadInOneUDPpacket ? (int)dev.MaxDataPayloadInOneUDPpacket : udpPacket.Length;
                if (eth_DPSTPoverUDP.Send(dev.IPaddress, dev.Port, udpPacket, maxBytesInPayload) == false)
                {
                    return ErrorCode.ErrInternalFailed;
                }
                else
                {
                    // The send itself succeeded, but a Close that ran meanwhile has cleared the
                    // device, so ErrClosed is reported.
                    if (this.ActuallyConnectedDevice == null)
                        return ErrorCode.ErrClosed;

                    //success, no exception thrown
                }
            }
            else
            {
                return retVal;
            }
            return ErrorCode.ERR_OK;
        }

    }
}
