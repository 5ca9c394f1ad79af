/*
 * Runs one TCP connection to a device from the Ethernet device finder and turns the received byte
 * stream into API packets. Open connects the raw client and starts a background read thread. When
 * the device asks for it, Open also starts a keep-alive timer, then runs the descriptor step and
 * raises OnOpen; a failure in that step undoes all three. The read thread feeds each byte to a
 * PacketReceiver, whose packets are translated and raised through OnDataPacketReceived. Each
 * successful send restarts the keep-alive countdown; when it runs out, a connection-status probe
 * is tried up to three times and Close is called if all fail.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP.LowLevel;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils;
using CommunicationLibrary.Communication.Utils.ThreadSynchronization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Timers;

namespace CommunicationLibrary.Communication.Interface.Ethernet.TCP
{
    /// <summary>
    /// Ethernet communication interface, which use some kind of tcp communication.
    /// Contain logic for acquire incoming packets from stream and decoding of packets.
    /// </summary>
    public class EthTCP_APIpacketInterface : APIpacketInterface_Base<Device_EthernetTCP>, ICommInterface
    {
        /// <summary>
        /// Created once here, but each OpenSocket call replaces its inner TcpClient, so one
        /// instance serves repeated Open and Close cycles.
        /// </summary>
        private EthTCPclientRaw ethTCPclientRaw;                //TCP/IP interface

        /// <summary>
        /// Guards eth_DPSTPdeviceFinder so that ChangeDeviceFinder cannot swap it while GetDevices
        /// is reading from it.
        /// </summary>
        private object eth_DPSTPdeviceFinder_Lock = new object();
        public Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder;

        /// <summary>
        /// Null whenever keep-alive is off; Init creates it only when it is null, and Deinit sets
        /// it back to null.
        /// </summary>
        private System.Timers.Timer ConnectionKeepAliveTimer;
        private object ConnectionKeepAliveTimerLock = new object();

        private Thread ReceivingThread;
        /// <summary>
        /// Loop condition of ReadThread; it is volatile so the read thread sees StopReadThread's
        /// write without taking the lock.
        /// </summary>
        private volatile bool ReadThreadRun;
        /// <summary>
        /// Created by StopReadThread before it clears ReadThreadRun; the read thread calls
        /// MarkFinish on it after leaving its loop, and StopReadThread waits on it.
        /// </summary>
        private Rendezvous rendezvousReadThread;
        private object ReadThreadWaitHandleLock = new object();

        public EthTCP_APIpacketInterface(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            ethTCPclientRaw = new EthTCPclientRaw();
            this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;
            // Routes the base class's access-denied callback to the public
            // OnOpeningAccessDeniedEvent.
            this.OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
        }

        /// <summary>
        /// Because of called in constructor is necesarry to change device finder in defined device finder opened.
        /// </summary>
        /// <param name="eth_DPSTPdeviceFinder"></param>
        public void ChangeDeviceFinder(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            // Takes the same lock as GetDevices, so a swap waits for any listing that is in
            // progress.
            lock(eth_DPSTPdeviceFinder_Lock)
            {
                this.eth_DPSTPdeviceFinder = eth_DPSTPdeviceFinder;                    
            }
        }

        private object _OnDataPacketReceivedLock = new object();
        private event DlgOnDataPacketReceived _OnDataPacketReceived;

        /// <summary>
        /// Event is raising when new packet is receieved.
        /// </summary>
        public event DlgOnDataPacketReceived OnDataPacketReceived
        {
            add
            {
                lock(_OnDataPacketReceivedLock)
                {
                    // Skips a delegate already in the invocation list, so adding the same handler
                    // twice still calls it only once per packet.
                    if(_OnDataPacketReceived == null || !_OnDataPacketReceived.GetInvocationList().Contains(value))
                    {
                        _OnDataPacketReceived += value;
                    }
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
        /// With no subscriber the denial stands as ERR_CMD_ACCESS_DENIED; a subscriber's return
        /// value replaces it.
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
        /// Close port if exist. Safety invoke event Close for currently connected device and destroy Reference to this device.
        /// </summary>
        public void Close()
        {
            // The socket is closed first so the read loop's IsOpen test fails. The device is
            // captured and cleared before the thread stop, so OnClose still receives it and a
            // later Open is not refused with ErrOpened.
            ethTCPclientRaw.CloseSocket();
            Device_EthernetTCP dev = ActuallyConnectedDevice;
            ActuallyConnectedDevice = null;
            // Blocks until the read thread has left its loop.
            StopReadThread();

            if(ConnectionKeepAliveTimer != null)
            {
                Deinit_ConnectionKeepAliveTimer();
            }

            // A second Close finds dev null, so OnClose is raised once for each connection.
            if(dev != null)
            {
                OnClose?.Invoke(dev);
            }
        }

        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

        /// <summary>
        /// Builds new Device_EthernetTCP objects on each call from the finder's current list,
        /// keeping only TCP entries; returns an empty list when there is no finder.
        /// </summary>
        public List<DeviceBase> GetDevices()
        {
            lock (eth_DPSTPdeviceFinder_Lock)
            {
                List<DeviceBase> dev = new List<DeviceBase>();

                if (eth_DPSTPdeviceFinder == null)
                {
                    return dev;
                }

                foreach(Eth_DeviceInfoBase d in eth_DPSTPdeviceFinder.GetAvailableDevices())
                {
                    if (d is Eth_DeviceInfoTCP)
                    {
                        Eth_DeviceInfoTCP info = (d as Eth_DeviceInfoTCP);
                        Device_EthernetTCP APIdev = new Device_EthernetTCP();

                        // The finder's Guid bytes, written as hex, become the device identifier.
                        string guidString = Conversions.ConvertByteArrayToHexString(d.Guid);
                        APIdev.ParentCommInterface = this;
                        APIdev.Identificator = guidString;
                        // The server close timeout becomes the keep-alive interval, which Open
                        // scales to three quarters.
                        APIdev.KeepAliveInterval = info.ServerCloseTimeout;
                        APIdev.KeepAliveIntervalUse = info.ServerCloseTimeoutUse;
                        APIdev.Name = info.Name;
                        APIdev.TargetIPaddress = info.endPoint.Address;
                        APIdev.TargetPort = info.Port;
                        APIdev.FWstate = info.FWstate;

                        dev.Add(APIdev);
                    }
                }

                return dev;
            }
        }

        public List<CommTarget> GetTargets()
        {
            return BaseGetTargets(this);
        }

        /// <summary>
        /// Check if currently reference is established. This check is now only internal.
        /// </summary>
        public bool IsOpen()
        {
            return ethTCPclientRaw.IsOpen();
        }
        
        /// <summary>
        /// Takes milliseconds; a timer that already exists is left untouched, interval included.
        /// </summary>
        private void Init_ConnectionKeepAliveTimer(UInt64 interval_ms)
        {
            lock(ConnectionKeepAliveTimerLock)
            {
                if(ConnectionKeepAliveTimer == null)
                {
                    ConnectionKeepAliveTimer = new System.Timers.Timer();
                    // One-shot: after each firing it stays stopped until the Elapsed handler or a
                    // send starts it again.
                    this.ConnectionKeepAliveTimer.AutoReset = false;
                    this.ConnectionKeepAliveTimer.Elapsed += ConnectionKeepAliveTimer_Elapsed;
                    this.ConnectionKeepAliveTimer.Interval = interval_ms;
                    this.ConnectionKeepAliveTimer.Enabled = true;
                    this.ConnectionKeepAliveTimer.Start();
                }
            }
        }

        private void Deinit_ConnectionKeepAliveTimer()
        {
            lock(ConnectionKeepAliveTimerLock)
            {
                // When no timer exists, the null dereference is swallowed, so Open's failure path
                // can call this whether or not keep-alive was started.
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

        private void Reset_ConnectionKeepAliveTimer()
        {
            lock(ConnectionKeepAliveTimerLock)
            {
                // Stop then Start restarts the full countdown, so a probe runs only after a whole
                // interval with no sends. With keep-alive off, the exception from the null timer
                // is swallowed and nothing happens.
                try
                {
                    ConnectionKeepAliveTimer.Stop();
                    ConnectionKeepAliveTimer.Start();
                }
                catch { }
            }
        }

        private void ConnectionKeepAliveTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock(ConnectionKeepAliveTimerLock)
            {
                try
                {
                    // If Deinit has already nulled the timer, Stop throws and the handler returns
                    // without probing.
                    ConnectionKeepAliveTimer.Stop();
                }
                catch { return; }
            }

            // Up to three probes, each passed a 500 ms timeout.
            int trialCount = 3;
            int fails = 0;
            int timeout = 500;

            //Send keepalive command
            CommTarget target = new CommTarget();
            target.commInterface = this;
            target.Device = ActuallyConnectedDevice;
            target.TargetNumber = 0;
            // The probe goes to target 0 of the main type, using the first target's state, or
            // unknown when there are no targets.
            target.TargetState = GetTargets().FirstOrDefault()?.TargetState ?? TargetState_t.unknown;
            target.TargetType = TargetType_t.main;

            for (int i = 0; i < trialCount; i++)
            {
                CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive> commandGeneric = new CommandGeneric_Sync<AppConnectionStatus_Send, AppConnectionStatus_Receive>((uint)CommandCodes.SystemInfoAndEvents.AppConnectionStatus);
                AppConnectionStatus_Receive _r = commandGeneric.SendSync(target, new AppConnectionStatus_Send(), timeout);

                // ERR_CMD_NOT_EXIST counts as success just like ERR_OK; either one ends the tries
                // and resets the fail count.
                if (_r.Error == ErrorCode.ERR_OK || _r.Error == ErrorCode.ERR_CMD_NOT_EXIST)
                {
                    fails = 0;
                    break;
                }
                else
                {
                    fails++;
                }
            }

            // fails reaches trialCount only when all three tries failed. For example, two failures
            // followed by ERR_OK leave fails at 0, and the timer is restarted.
            if (fails >= trialCount)
            {
                /// Close with notification interface through Close event.
                Close();
            }
            else
            {
                lock (ConnectionKeepAliveTimerLock)
                {
                    // Null-conditional because a Close from another thread may have removed the
                    // timer in the meantime.
                    ConnectionKeepAliveTimer?.Start();
                }
            }
        }

        /// <summary>
        /// Open port defined by device parameter. Safety invoke event OnOpen.
        /// Because communication interface BCI can be operated only with only one device, first invoke is here.
        /// </summary>
        /// <param name="device"></param>
        public ErrorCode Open(DeviceBase device)
        {
            // Non-TCP devices, null included, are rejected with ErrInvalidParameter.
            Device_EthernetTCP ethDevice = device as Device_EthernetTCP;

            if(ethDevice == null)
            {
                return ErrorCode.ErrInvalidParameter;
            }
            else
            {
                // Only one device can be open at a time; a second Open before Close gets
                // ErrOpened.
                if(ActuallyConnectedDevice != null)
                {
                    return ErrorCode.ErrOpened;
                }
                else
                {
                    // OpenTimeout bounds the connect wait; on a timeout or an error the raw client
                    // returns false.
                    bool socketOpened = ethTCPclientRaw.OpenSocket(ethDevice.TargetIPaddress, ethDevice.TargetPort, (int)this.OpenTimeout);
                    if (!socketOpened)
                    {
                        return ErrorCode.ErrInternalFailed;
                    }

                    // Started before the descriptor step, and undone together with the socket and
                    // the timer if that step fails.
                    StartReadThread();

                    if (ethDevice.KeepAliveIntervalUse)
                    {
                        UInt32 interval;
                        interval = ethDevice.KeepAliveInterval;
                        // Three quarters of the device's interval, with integer division: for
                        // example, 4000 ms gives 4000*3/4 = 3000 ms, and 1001 gives 750.
                        interval = interval * 3 / 4;

                        Init_ConnectionKeepAliveTimer(interval);
                    }

                    ErrorCode err = GetDeviceDescriptorAndSetProtocolType(this, ethDevice);
                    if(err != ErrorCode.ERR_OK)
                    {
                        // On failure OnOpen is not raised, and the descriptor step's error is
                        // returned unchanged.
                        ethTCPclientRaw.CloseSocket();
                        StopReadThread();
                        Deinit_ConnectionKeepAliveTimer();
                        return err;
                    }

                    OnOpen?.Invoke(ethDevice);
                    return ErrorCode.ERR_OK;
                } 
            }
        }

        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            byte[] dataToSend;
            // Encodes first, so an encoding error is returned before the connection is checked.
            ErrorCode err = CreatePacketBitstreamToSend(out dataToSend, target, packet, true);

            if (err == ErrorCode.ERR_OK)
            {
                if (ethTCPclientRaw.IsOpen() == false)
                {
                    return ErrorCode.ErrClosed;
                }

                // Only TCP devices are accepted as the target's device; anything else, null
                // included, yields ErrNullReference.
                if (target.Device is Device_EthernetTCP == false)
                {
                    return ErrorCode.ErrNullReference;
                }

                // This overload sets no write timeout, so the call can block until the stream
                // accepts all bytes.
                if (ethTCPclientRaw.SendData(dataToSend, 0, dataToSend.Length) == false)
                {
                    return ErrorCode.ErrInternalFailed;
                }

                // A successful send counts as activity and postpones the next keep-alive probe.
                Reset_ConnectionKeepAliveTimer();

                // Reports ErrClosed if the interface has no device by now, even though the bytes
                // were already written.
                if (ActuallyConnectedDevice == null)
                {
                    return ErrorCode.ErrClosed;
                }
                
            }
            else
            {
                return err;
            }

            return ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Function StartReadThread start new data acquiring thread which is used for acquire new incoming packets over specified tcp connection.
        /// </summary>
        private void StartReadThread()
        {
            // A thread that is already running is kept; an Open after a Close that stopped the
            // thread gets a new one.
            lock(ReadThreadWaitHandleLock)
            {
                if(ReadThreadRun == true)
                {
                    return;
                }
            }

            ReceivingThread = new Thread(ReadThread);
            // Background, so a reader that is still running does not keep the process alive.
            ReceivingThread.IsBackground = true;

            lock (ReadThreadWaitHandleLock)
            {
                /// Must be in lock because needs that property ReadThreadRun be changed before end of lock section
                ReadThreadRun = true;
            }
            
            // ReadThreadRun is already true here, so the loop's first test passes. If it were
            // false, the thread would exit at once and call MarkFinish on a null rendezvous.
            ReceivingThread.Start();
        }

        private void StopReadThread()
        {
            lock (ReadThreadWaitHandleLock)
            {
                if (ReadThreadRun == false)
                {
                    return;
                }
            }

            // Must exist before the flag is cleared, because the read thread reaches MarkFinish
            // right after its loop ends.
            rendezvousReadThread = new Rendezvous();
            rendezvousReadThread.MarkStart();

            lock (ReadThreadWaitHandleLock)
            {
                ReadThreadRun = false;
            }

            // Waits for the read thread, which can take up to about one TCPreadTimeout if a read
            // is blocked.
            rendezvousReadThread.Wait();
            rendezvousReadThread = null;

        }

        /// <summary>
        /// Relative long running thread which wait for new data to compose packets from raw data. Data acquiring, checking and packet composition is delegated to PacketReceiver class.
        /// </summary>
        private void ReadThread()
        {
            // A new PacketReceiver for each thread, so each connection starts decoding without
            // bytes left over from the previous one.
            PacketReceiver packetReceiver = new PacketReceiver();
            packetReceiver.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;

            // Checked once per pass; each read waits at most TCPreadTimeout, which bounds how long
            // a stop takes.
            while (ReadThreadRun)
            {
                try
                {
                    byte[] buffer;
                    // A timed-out read returns false with an empty buffer, so only a true return
                    // with zero bytes means end of stream.
                    if (ActuallyConnectedDevice != null && ethTCPclientRaw.IsOpen() && ethTCPclientRaw.ReadData(out buffer, TCPreadMaxSizeInOneLoop, TCPreadTimeout))
                    {
                        // A read of 0 bytes is the end of the stream: the device closed the
                        // connection. Close joins this thread, so it runs on another one.
                        if (buffer.Length == 0)
                        {
                            ethTCPclientRaw.CloseSocket();
                            System.Threading.Tasks.Task.Run(() => Close());
                        }
                        foreach (byte _b in buffer)
                        {
                            // Bytes go to the decoder one at a time, in stream order.
                            packetReceiver.ReceivingProcessDecodingInputStream(_b);
                        }
                    }
                }
                catch
                {
                    /// Any unexpected events or if reached timeout of acquiring data
                }
            }

            rendezvousReadThread.MarkFinish();
        }

        private void PacketReceiverHandle_OnPacketReceived(object packet)
        {
            CommTarget target;
            API_packet API_packet;
            
            // Packets that cannot be mapped to both a target and an API packet are dropped without
            // notice.
            TranslateToAPIpacket(packet, this, out target, out API_packet);

            if (target != null && API_packet != null)
            {
                _OnDataPacketReceived?.Invoke(target, API_packet);
            }
        }

        /// <summary>
        /// Milliseconds Open waits for the connect.
        /// </summary>
        public int OpenTimeout = 1000;
        /// <summary>
        /// Milliseconds each read may block.
        /// </summary>
        public int TCPreadTimeout = 50;
        /// <summary>
        /// Size of the read buffer, so one pass handles at most 1024 bytes by default.
        /// </summary>
        public int TCPreadMaxSizeInOneLoop = 1024;
    }
}
