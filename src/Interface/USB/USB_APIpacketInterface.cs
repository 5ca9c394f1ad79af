/*
 * Wraps UsbVdx as a packet interface for one open Device_USB at a time. Opening starts UsbVdx's
 * transfer thread and a separate read thread here, which empties the receive FIFO into a
 * PacketReceiver; decoded packets are translated and passed to OnDataPacketReceived subscribers.
 * The read thread sleeps on an AutoResetEvent that UsbVdx's OnReceiveBufferNotFreeSignal sets
 * while received bytes wait. Closing, whether through Close or through UsbVdx's closed or error
 * events, stops the read thread, raises OnClose, clears ActuallyConnectedDevice and drops the
 * packet subscribers. SendPacket encodes a packet and queues its bytes in UsbVdx's send FIFO.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Fifo = CommunicationLibrary.Communication.Utils.FIFO.Fifo;
using CommunicationLibrary.Communication.Interface.USB.LowLevel;
using System.Linq;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Utils.ThreadSynchronization;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.General.Devices;

namespace CommunicationLibrary.Communication.Interface.USB
{
    /// <summary>
    /// This class provide high-level USB communications with HID devices supporting definite GUID class and VID & PID as Jaltetec protocol.
    /// </summary>
    public class USB_APIpacketInterface : APIpacketInterface_Base<Device_USB>, ICommInterface
    {
        private UsbVdx UsbVdxInterface;

        private List<USB_VID_PID> VID_PID;

        #region Receive data events definition and adding functions.
        private event DlgOnDataPacketReceived _OnDataPacketReceived;
        public event DlgOnDataPacketReceived OnDataPacketReceived // Definition of public event, handled in own class for thread safety.
        {
            add
            {
                lock (_OnDataPacketReceivedLock) // Object lock is here because of only one "_OnDataPacketReceived" handle, what is multicascast event.
                {
                    // A handler already in the invocation list is not added again, so subscribing
                    // twice still delivers each packet once.
                    if (_OnDataPacketReceived == null || !_OnDataPacketReceived.GetInvocationList().Contains(value))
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
        /// Handles the base OnOpeningAccessDenied; with no subscriber to OnOpeningAccessDeniedEvent
        /// the result is ERR_CMD_ACCESS_DENIED, otherwise the subscriber's result.
        /// </summary>
        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            if (OnOpeningAccessDeniedEvent ==null)
            {
                return ErrorCode.ERR_CMD_ACCESS_DENIED;
            }

            return OnOpeningAccessDeniedEvent(target);
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;
        #endregion

        private Thread ReceivingThread;

        private bool ReadThreadRun; // If true, read thread loop is running.
        /// <summary>
        /// A Set made while the read thread is not waiting stays signalled until its next WaitOne,
        /// so a signal arriving between a read and the wait is not lost.
        /// </summary>
        private AutoResetEvent ReadThreadWaitHandle = new AutoResetEvent(false); // The handle for sleeping thread instead of while loop until somesignal answera.
        private Object ReadThreadWaitHandleLock = new Object();
        private Rendezvous rendezvousReadThread = null;
        private object _OnDataPacketReceivedLock = new object();

        /// <summary>
        /// The constructor of this class with main initializing function.
        /// </summary>
        public USB_APIpacketInterface(List<USB_VID_PID> VID_PID)
        {
            UsbVdxInterface = new UsbVdx();
            this.VID_PID = VID_PID;

            UsbVdxInterface.OnUsBcommunicationClosed += UsbVdxInterface_OnUsBcommunicationClosed;
            UsbVdxInterface.OnUsBcommunicationError += UsbVdxInterface_OnUsBcommunicationError;
            UsbVdxInterface.OnReceiveBufferNotFreeSignal += UsbVdxInterface_OnReceiveBufferNotFreeSignal;

            this.OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
        }

        ~USB_APIpacketInterface()
        {
        }

        public void Set_VID_PID(List<USB_VID_PID> VID_PID)
        {
            this.VID_PID = VID_PID;
        }
        public List<USB_VID_PID> Get_VID_PID()
        {
            return this.VID_PID;
        }
        private void StartReadThread()
        {
            lock (ReadThreadWaitHandleLock)
            {
                if (ReadThreadRun)
                {
                    return;
                }
            }
            // The flag is set before Start, so ReadThread's loop condition is already true when
            // the thread begins.
            ReceivingThread = new Thread(ReadThread);
            ReceivingThread.IsBackground = true;

            lock (ReadThreadWaitHandleLock)
            {
                ReadThreadRun = true;
            }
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
            // The Rendezvous must exist before the flag is cleared, because ReadThread calls
            // MarkFinish on it as soon as its loop ends.
            rendezvousReadThread = new Rendezvous();
            rendezvousReadThread.MarkStart();

            lock (ReadThreadWaitHandleLock)
            {
                ReadThreadRun = false;
                // Wakes the thread from WaitOne so it can see the cleared flag; Wait below then
                // blocks until ReadThread has marked finish.
                ReadThreadWaitHandle.Set();
            }

            rendezvousReadThread.Wait();
            rendezvousReadThread = null;
        }

        private void ReadThread()
        {
            // A new receiver on each run, so decoding after a reopen does not continue from bytes
            // of the previous link.
            PacketReceiver PacketReceiverHandle = new PacketReceiver();
            PacketReceiverHandle.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;

            while (ReadThreadRun)
            {
                try
                {
                    if (ActuallyConnectedDevice != null && UsbVdxInterface.IsConnected && UsbVdxInterface.InputDataCount() > 0)
                    {
                        // Reads every byte counted at this moment; bytes arriving later wait for
                        // the next signal. If ReadData throws, the exception is caught below and
                        // the thread goes back to waiting.
                        byte[] readed_data = UsbVdxInterface.ReadData(UsbVdxInterface.InputDataCount());
                        foreach (byte b in readed_data)
                        {
                            PacketReceiverHandle.ReceivingProcessDecodingInputStream(b);
                        }
                    }
                }
                catch { }
                ReadThreadWaitHandle.WaitOne();
            }
            rendezvousReadThread.MarkFinish();

        }
        private void PacketReceiverHandle_OnPacketReceived(Object packet)
        {
            CommTarget target;
            API_packet frame;

            TranslateToAPIpacket(packet, this, out target, out frame);
                    
            // Packets that are not translated into both a target and a frame are dropped.
            if(target != null && frame != null)
            {
                _OnDataPacketReceived?.Invoke(target, frame);
            }
        }

        private void UsbVdxInterface_OnUsBcommunicationError()
        {
            // Runs on UsbVdx's communication thread. After an error, UsbVdx's cleanup also raises
            // the closed event; since this handler has already cleared ActuallyConnectedDevice,
            // the second handler returns and OnClose is raised once.
            if(ActuallyConnectedDevice == null)
            {
                return;
            }
            StopReadThread();
            OnClose?.Invoke(ActuallyConnectedDevice);

            ActuallyConnectedDevice = null;
            lock (_OnDataPacketReceivedLock)
            {
                // Subscribers are dropped, so listeners must subscribe again after the next Open.
                _OnDataPacketReceived = null;
            }
        }
        private void UsbVdxInterface_OnUsBcommunicationClosed()
        {
            if (ActuallyConnectedDevice == null)
            {
                return;
            }
            StopReadThread();
            OnClose?.Invoke(ActuallyConnectedDevice);
            ActuallyConnectedDevice = null;
            lock (_OnDataPacketReceivedLock)
            {
                _OnDataPacketReceived = null;
            }
        }
        private void UsbVdxInterface_OnReceiveBufferNotFreeSignal()
        {
            lock (ReadThreadWaitHandleLock)
            {
                if (ReadThreadRun)
                {
                    ReadThreadWaitHandle.Set(); // Units reading thread loop from sleep mode.
                }
            }
        }

        public void Close()
        {

            // If the link is running, UsbVdx.Close joins its thread, whose closed event runs the
            // handler while ActuallyConnectedDevice is still set. That handler raises OnClose and
            // clears the field, so temp is null here and OnClose is not raised twice.
            UsbVdxInterface.Close();
            var temp = ActuallyConnectedDevice;
            ActuallyConnectedDevice = null;

            StopReadThread();

            if (temp != null)
            {
                OnClose?.Invoke(temp);
            }
        }

        public List<DeviceBase> GetDevices()
        {
            List<DeviceBase> devices = new List<DeviceBase>();
            foreach (var VID_PID_i in this.VID_PID)
            {
                // Results for each VID/PID pair are appended in list order; a pair with no device
                // adds nothing.
                devices.AddRange(UsbVdxInterface.GetAccessibleDevicesUsb(VID_PID_i.VID, VID_PID_i.PID).ToList());
            }
            foreach (DeviceBase d in devices)
            {
                d.ParentCommInterface = this;
            }
            return devices;
        }

        public bool IsOpen()
        {
            return UsbVdxInterface.IsConnected;
        }
        public ErrorCode Open(DeviceBase device)
        {
            if (device is Device_USB dev)
            {
                if (ActuallyConnectedDevice != null)
                {
                    return ErrorCode.ErrOpened;
                }

                // Refused while a device is recorded as connected; UsbVdx.Open itself returns true
                // only for the path already open.
                if (UsbVdxInterface.Open(dev.Port) == false)
                {
                    return ErrorCode.ErrInternalFailed;
                }
                // The read thread starts before the descriptor query, so bytes the device returns
                // during the query are decoded.
                StartReadThread();

                ErrorCode result = GetDeviceDescriptorAndSetProtocolType(this, dev);

                if (result != ErrorCode.ERR_OK)
                {
                    // Ends the link when the query fails; the caller receives the query's error
                    // code rather than ErrInternalFailed.
                    UsbVdxInterface.Close();
                    return result;
                }

                OnOpen?.Invoke(dev);

                return ErrorCode.ERR_OK;
            }
            return ErrorCode.ErrInvalidParameter;
        }
        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            byte[] BitstreamToSend;

            ErrorCode result = CreatePacketBitstreamToSend(out BitstreamToSend, target, packet, true);
            if (result == ErrorCode.ERR_OK)
            {
                // Checked only after encoding, so an encoding error is returned even when the link
                // is closed.
                if (!UsbVdxInterface.IsConnected)
                {
                    return ErrorCode.ErrClosed;
                }

                // Only queues the bytes; the USB thread sends them in 64-byte bulk writes (one
                // type byte plus up to 63 data bytes) once 63 are waiting or 5 ms have passed.
                UsbVdxInterface.SendData(BitstreamToSend, 0, BitstreamToSend.Length);
                // A close during SendData clears the device, and the queued data may never be
                // sent, so ErrClosed is reported.
                if (ActuallyConnectedDevice == null)
                {
                    return ErrorCode.ErrClosed;
                }
            }
            else
            {
                return result;
            }

            return ErrorCode.ERR_OK;
        }

        public List<CommTarget> GetTargets()
        {
            return this.BaseGetTargets(this);
        }

        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

    }

}
