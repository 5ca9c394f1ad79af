/*
 * Serves one device reached over a shared UDP transport, Eth_MultiDPSTPoverUDP, as a command
 * packet interface. Open registers with the transport, starts a keep-alive timer when the device
 * asks for one and reads the device descriptors, undoing the registration if that fails. Incoming
 * datagrams are filtered to the connected device's address and port, reassembled by a
 * PacketReceiver and raised as API packets, while SendPacket builds a bitstream and hands it to
 * the transport in parts. The keep-alive timer polls the device and calls Close after three
 * unanswered attempts.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.UDPmultiConnection
{
    public class MultiEthUDP_APIpacketInterface : APIpacketInterface_Base<Device_MultiEthernetUDP>, ICommInterface
    {
        PacketReceiver packetReceiverHandle;

        Eth_MultiDPSTPoverUDP eth_MultiDPSTPoverUDP;
        public Eth_MultiDPSTPoverUDP EthMultiDPSTPoverUDP { get { return eth_MultiDPSTPoverUDP; } }

        /// <summary>
        /// Exists only while a keep-alive is needed: Open creates it when the device uses an
        /// activity period, and otherwise, or after Close, it is null.
        /// </summary>
        System.Timers.Timer ConnectionKeepAliveTimer;

        public MultiEthUDP_APIpacketInterface(Eth_MultiDPSTPoverUDP eth_MultiDPSTPoverUDP)
        {
            this.eth_MultiDPSTPoverUDP = eth_MultiDPSTPoverUDP;

            packetReceiverHandle = new PacketReceiver();
            packetReceiverHandle.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;
                        
            OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
        }

        /// <summary>
        /// Drops datagrams that do not come from the connected device's address and port, and all
        /// data while nothing is connected, before they reach the packet receiver.
        /// </summary>
        public void OnDPSTPoverUDPDataReceived(ReceivedDataQueueItem receivedData)
        {
            // Read once into a local so that a concurrent Close cannot null it between the check
            // and the comparison.
            Device_MultiEthernetUDP device = ActuallyConnectedDevice;
            if (device == null) return;

            if (receivedData.endPoint.Address.Equals(device.IPaddress)
                && receivedData.endPoint.Port == device.Port)
            {
                packetReceiverHandle.ReceivingProcess(receivedData.data.ToArray());
            }
        }

        /// <summary>
        /// Raises OnDataPacketReceived only when the packet could be turned into both a target and
        /// an API packet.
        /// </summary>
        private void PacketReceiverHandle_OnPacketReceived(object packet)
        {
            CommTarget target;
            API_packet apiPacket;

            TranslateToAPIpacket(packet, this, out target, out apiPacket);

            if (target != null && apiPacket != null) _OnDataPacketReceived?.Invoke(target, apiPacket);
        }

        event DlgOnDataPacketReceived _OnDataPacketReceived;
        object _OnDataPacketReceivedLock = new object();

        /// <summary>
        /// The same handler added twice is kept once, so a repeated subscription does not deliver
        /// each packet twice; the lock keeps a concurrent add and remove from losing an update.
        /// </summary>
        public event DlgOnDataPacketReceived OnDataPacketReceived
        {
            add
            {
                lock (_OnDataPacketReceivedLock)
                {
                    if
                        (
                        _OnDataPacketReceived == null
                        ||
                        !_OnDataPacketReceived.GetInvocationList().Contains(value)
                        )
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
        /// With no OnOpeningAccessDeniedEvent subscriber, access denial is reported as
        /// ERR_CMD_ACCESS_DENIED; otherwise the subscriber's answer is returned.
        /// </summary>
        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            if (OnOpeningAccessDeniedEvent == null)
            {
                return ErrorCode.ERR_CMD_ACCESS_DENIED;
            }
            else
            {
                return OnOpeningAccessDeniedEvent(target);
            }
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        /// <summary>
        /// The device is read and cleared before OnClose, so handlers see no connected device and a
        /// second Close raises no second event.
        /// </summary>
        public void Close()
        {
            eth_MultiDPSTPoverUDP.Close(this);

            Deinit_ConnectionKeepAliveTimer();

            /**************************************************************/
            // Event OnClose
            Device_MultiEthernetUDP device = ActuallyConnectedDevice;
            ActuallyConnectedDevice = null;
            if (device != null) OnClose?.Invoke(device);
        }

        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

        /// <summary>
        /// Only UDP_DPSTP entries become devices, and other info types such as TCP are skipped. The
        /// hex form of the GUID bytes becomes the device identifier.
        /// </summary>
        public List<DeviceBase> GetDevices()
        {
            List<DeviceBase> devices = new List<DeviceBase>();
            foreach (var dd in eth_MultiDPSTPoverUDP.GetDevices())
            {
                if (dd is Eth_DeviceInfoUDP_DPSTP)
                {
                    var inf = dd as Eth_DeviceInfoUDP_DPSTP;
                    var device = new Device_MultiEthernetUDP();
                    string guid = Conversions.ConvertByteArrayToHexString(dd.Guid);
                    
                    device.ParentCommInterface = this;
                    device.Identificator = guid;
                    device.IPaddress = inf.endPoint.Address;
                    device.Port = inf.Port;
                    device.Name = inf.Name;
                    device.IPaddressLocalNetworkAdapter = inf.LocalEndPoint.Address;
                    device.MaxDataPayloadInOneUDPpacket = inf.MaxUDPPacketSize;
                    device.FWstate = inf.FWstate;

                    device.ActivityRequestPeriodTimeout = inf.ActivityRequestPeriodTimeout;
                    device.ActivityRequestPeriodTimeoutUse = inf.ActivityRequestPeriodTimeoutUse;

                    devices.Add(device);
                }
            }
            return devices;
        }

        public List<CommTarget> GetTargets()
        {
            return BaseGetTargets(this);
        }

        /// <summary>
        /// Only the first call creates a timer. With AutoReset off it fires once per start, and the
        /// Elapsed handler restarts it.
        /// </summary>
        void Init_ConnectionKeepAliveTimer(UInt64 interval_ms)
        {
            lock (ConnectionKeepAliveTimerLock)
            {
                if (ConnectionKeepAliveTimer == null)
                {
                    ConnectionKeepAliveTimer = new System.Timers.Timer();

                    ConnectionKeepAliveTimer.AutoReset = false;
                    ConnectionKeepAliveTimer.Elapsed += ConnectionKeepAliveTimer_Elapsed;
                    ConnectionKeepAliveTimer.Interval = interval_ms;
                    ConnectionKeepAliveTimer.Enabled = true;
                    ConnectionKeepAliveTimer.Start();
                }
            }
        }

        /// <summary>
        /// When no timer exists, the exception from the null access is caught and nothing happens.
        /// </summary>
        void Deinit_ConnectionKeepAliveTimer()
        {
            lock (ConnectionKeepAliveTimerLock)
            {
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                    ConnectionKeepAliveTimer.Elapsed -= ConnectionKeepAliveTimer_Elapsed;
                    ConnectionKeepAliveTimer.Dispose();
                    ConnectionKeepAliveTimer = null;
                }
                catch { }
            }
        }

        /// <summary>
        /// Restarting a System.Timers.Timer begins a full interval again, which pushes the next
        /// keep-alive check back.
        /// </summary>
        void Reset_ConnectionKeepAliveTimer()
        {
            lock (ConnectionKeepAliveTimerLock)
            {
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                    ConnectionKeepAliveTimer.Start();
                }
                catch { }
            }
        }

        object ConnectionKeepAliveTimerLock = new object();

        /// <summary>
        /// The timer is stopped first so the poll below cannot overlap a restart; if the timer is
        /// already gone, the check is abandoned.
        /// </summary>
        private void ConnectionKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            int retryCount = 3;
            int NotRespondCount = 0;
            
            lock (ConnectionKeepAliveTimerLock)
            {
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                }
                catch { return; }
            }

            int ResponseWaitingTimeout_ms = 500;

            CommTarget target = new CommTarget();
            target.commInterface = this;
            target.Device = ActuallyConnectedDevice;
            target.TargetNumber = 0;
            // The target state comes from the first known target, or is unknown when there is
            // none.
            target.TargetState = GetTargets().FirstOrDefault()?.TargetState ?? TargetState_t.unknown;
            target.TargetType = TargetType_t.main;

            for (int i = 0; i < retryCount; i++)
            {
                CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive> cmd = new CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnectionStatus);
                
                // Each attempt sends a fresh AppConnectionStatus command and waits up to 500 ms
                // for its reply.
                var recv = cmd.SendSync(target, new AppConnectionStatus_Send(), ResponseWaitingTimeout_ms);

                // ERR_CMD_NOT_EXIST still shows the device is answering, so it counts as alive
                // just like ERR_OK.
                if (recv.Error == ErrorCode.ERR_OK || recv.Error == ErrorCode.ERR_CMD_NOT_EXIST)
                {
                    NotRespondCount = 0;
                    break;
                }
                else
                {
                    NotRespondCount++;
                }
            }

            // Only three failed attempts in a row close the interface, each waiting up to 500 ms;
            // any success breaks out of the loop with a count of 0.
            if (NotRespondCount >= retryCount)
            {
                Close();
                return;
            }
            else
            {
                lock (ConnectionKeepAliveTimerLock)
                {
                    // The null-conditional skips the restart when Close has removed the timer in
                    // the meantime.
                    ConnectionKeepAliveTimer?.Start();
                }
            }
        }

        public ErrorCode Open(DeviceBase device)
        {
            var devEthMultiUDP = device as Device_MultiEthernetUDP;
            if (devEthMultiUDP != null)
            {
                // One interface serves one device, so a second Open while connected returns
                // ErrOpened.
                if (ActuallyConnectedDevice != null) return ErrorCode.ErrOpened;

                ErrorCode ret = eth_MultiDPSTPoverUDP.Open(this, devEthMultiUDP);
                if (ret != ErrorCode.ERR_OK) return ret;

                /**************************************************************/
                // Initialize KeepAliveTimer

                if(devEthMultiUDP.ActivityRequestPeriodTimeoutUse)
                {
                    // Polls at three quarters of the device's period so that a check lands before
                    // the period runs out: for example, 4000 ms gives 3000 ms, and integer
                    // division turns 10 ms into 7 ms.
                    uint timerInterval_ms = (devEthMultiUDP.ActivityRequestPeriodTimeout * 3) / 4;
                    Init_ConnectionKeepAliveTimer(timerInterval_ms);
                }

                /**************************************************************/
                // Get device descriptors.
                                
                ret = GetDeviceDescriptorAndSetProtocolType(this, devEthMultiUDP);
                // A failure here undoes the transport registration and the timer, so the interface
                // is left closed.
                if(ret != ErrorCode.ERR_OK)
                {
                    eth_MultiDPSTPoverUDP.Close(this);
                    Deinit_ConnectionKeepAliveTimer();
                    return ret;
                }
                
                /**************************************************************/
                // Event OnOpen
                OnOpen?.Invoke(devEthMultiUDP);

                return ErrorCode.ERR_OK;
            }
            else
                return ErrorCode.ErrInvalidParameter;
        }

        public bool IsOpen()
        {
            return eth_MultiDPSTPoverUDP.IsInterfaceOpen(this);
        }

        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            // The bitstream is built before the open check, so a packet error is reported even
            // when the interface is closed.
            ErrorCode ret = CreatePacketBitstreamToSend(out byte[] packetBitstreamToSend, target, packet, false);
            if (ret != ErrorCode.ERR_OK)
            {
                return ret;
            }

            if (!eth_MultiDPSTPoverUDP.IsInterfaceOpen(this))
                return ErrorCode.ErrClosed;

            Device_MultiEthernetUDP eth = target.Device as Device_MultiEthernetUDP;
            if (eth == null)
                return ErrorCode.ErrNullReference;

            // The part size is the device's maximum UDP payload, or the packet's own length when
            // shorter; Send splits a longer packet into parts of that size.
            int sendLength = packetBitstreamToSend.Length >= eth.MaxDataPayloadInOneUDPpacket ? ((int)eth.MaxDataPayloadInOneUDPpacket) : packetBitstreamToSend.Length;
            
            if (!eth_MultiDPSTPoverUDP.Send(eth.IPaddress, eth.Port, packetBitstreamToSend, sendLength))
                return ErrorCode.ErrInternalFailed;

            // This check runs after the send. If the device was closed in the meantime, ErrClosed
            // is returned even though the data has already gone to the transport.
            if (ActuallyConnectedDevice == null)
                return ErrorCode.ErrClosed;

            return ErrorCode.ERR_OK;
        }
    }
}
