/*
 * Exchanges API packets with a Bluetooth device over a serial port. GetDevices lists candidates
 * either from registry entries or, when FullScan is set, from a timed Bluetooth discovery matched
 * against WMI serial ports. Open configures and opens the port, then asks the device for its
 * descriptor. Incoming bytes go one at a time into a PacketReceiver, whose decoded packets are
 * translated into a target and an API packet and raised through OnDataPacketReceived. SendPacket
 * writes under a lock; a write failure while a device is connected closes the port, raises OnClose
 * and drops the data subscribers.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;

using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using Microsoft.Win32;
using CommunicationLibrary.Communication.General.Target;
using System.Threading.Tasks;
using CommunicationLibrary.Communication.Utils.OsUtil;


namespace CommunicationLibrary.Communication.Interface.Bluetooth
{
    /// <summary>
    /// Holds a single SerialPort reused across Open and Close, so one instance serves at most one
    /// connected device, tracked in ActuallyConnectedDevice.
    /// </summary>
    public class Bluetooth_APIpacketInterface : APIpacketInterface_Base<Device_Bluetooth>, ICommInterface
    {
        /// <summary>
        /// Read and write timeout in milliseconds. A write that stalls longer throws and takes the
        /// communication-error path in SendPacket.
        /// </summary>
        private const int SerialPortTimeout = 500;
        private System.IO.Ports.SerialPort _SerialPort;
        private PacketReceiver packetReceiverHandle;
        private readonly object _sendSync = new object();
        public delegate void DlgOnSerialPortCommunicationError();
        /// <summary>
        /// Raised by SendPacket when writing throws. The constructor subscribes
        /// ComPort_OnSerialPortCommunicationError, so the failure reaches the teardown handler.
        /// </summary>
        public event DlgOnSerialPortCommunicationError OnSerialPortCommunicationError;
        private object _BluetoothFullScanLock = new object();
        private bool _BluetoothFullScan = false;
        /// <summary>
        /// Chooses the listing method in GetDevices: false reads the registry, true runs a
        /// discovery. The value is read once when GetDevices starts.
        /// </summary>
        public bool FullScan { 
            get
            {
                lock (_BluetoothFullScanLock)
                {
                    return _BluetoothFullScan;
                }
            }
            set
            {
                lock(_BluetoothFullScanLock)
                {
                    _BluetoothFullScan = value;
                }
            }
        }

        /// <summary>
        /// Bound on waiting for the discovery task in GetDevices. The default of 20000 is 20
        /// seconds.
        /// </summary>
        public UInt32 FulScanTimeout_ms = 20000;

        private event DlgOnDataPacketReceived _OnDataPacketReceived;
        private object _OnDataPacketReceivedLock = new object();
        public event DlgOnDataPacketReceived OnDataPacketReceived
        {
            add
            {
                lock (_OnDataPacketReceivedLock)
                {
                    // Skips a handler already in the invocation list, so subscribing the same
                    // delegate twice still delivers each packet once. Remove drops it normally.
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
        /// Default answer to an access-denied open. It forwards to an OnOpeningAccessDeniedEvent
        /// subscriber when one exists, and otherwise returns ERR_CMD_ACCESS_DENIED.
        /// </summary>
        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            if (OnOpeningAccessDeniedEvent != null) return OnOpeningAccessDeniedEvent.Invoke(target);
            return ErrorCode.ERR_CMD_ACCESS_DENIED;
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        /// <summary>
        /// Wires the decoder, the error handler and the access-denied default once. The port gets
        /// its timeouts here; its name and baud rate are set in Open.
        /// </summary>
        public Bluetooth_APIpacketInterface()
        {
            packetReceiverHandle = new PacketReceiver();
            packetReceiverHandle.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;

            OnSerialPortCommunicationError += ComPort_OnSerialPortCommunicationError;

            _SerialPort = new System.IO.Ports.SerialPort { ReadTimeout = SerialPortTimeout, WriteTimeout = SerialPortTimeout};
            _SerialPort.DataReceived += _SerialPort_DataReceived;
            OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
        }

        /// <summary>
        /// Reads only the count that BytesToRead reports on entry and hands each byte to the
        /// decoder, so bytes arriving meanwhile wait for the next event or poll. The event
        /// arguments are never used, which lets MonoReadThread pass null.
        /// </summary>
        private void _SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int i;

            // Counts down from BytesToRead-1 to 0 with one read per step: with 3 bytes waiting, i
            // runs 2, 1, 0 and three bytes are read.
            for(i = _SerialPort.BytesToRead-1; i >= 0; i--){
                int data = _SerialPort.ReadByte();
                packetReceiverHandle.ReceivingProcessDecodingInputStream((byte)data);
            }
            
        }

        /// <summary>
        /// Mono never raises DataReceived: this thread polls the port opened with the given stream
        /// and ends with it.
        /// </summary>
        private void MonoReadThread(object stream)
        {
            try
            {
                // A reopen creates a new BaseStream, so an older polling thread sees the mismatch
                // and stops rather than reading alongside the new one.
                while (_SerialPort.BaseStream == stream)
                {
                    if (_SerialPort.BytesToRead > 0)
                    {
                        _SerialPort_DataReceived(_SerialPort, null);
                    }
                    else
                    {
                        Thread.Sleep(5);
                    }
                }
            }
            catch
            {
                // The port was closed: BaseStream throws and the thread ends.
            }
        }

        private void PacketReceiverHandle_OnPacketReceived(object packet)
        {
            CommTarget target;
            API_packet apiPacket;
            // TranslateToAPIpacket resolves which target sent the packet. When it yields no target
            // or no packet, nothing is raised.
            TranslateToAPIpacket(packet, this, out target, out apiPacket);
            if(target != null && apiPacket != null)
            {
                _OnDataPacketReceived?.Invoke(target, apiPacket);
            }
        }

        private void ComPort_OnSerialPortCommunicationError()
        {
            // With no connected device this handler does nothing, so the port is not closed and
            // subscribers are not cleared.
            if (ActuallyConnectedDevice == null) return;
            try
            {
                if (_SerialPort.IsOpen)
                {
                    _SerialPort.Close();
                }
            }
            catch { }

            // OnClose receives the device before the field is cleared. Because the data
            // subscribers are dropped afterwards, they must subscribe again after a later Open.
            OnClose?.Invoke(ActuallyConnectedDevice);
            ActuallyConnectedDevice = null;

            // Clears all subscribers in one step, under the accessors' lock.
            lock (_OnDataPacketReceivedLock)
            {
                _OnDataPacketReceived = null;
            }
        }

        public void Close()
        {
            try
            {
                // When the port is already closed, Close returns without raising OnClose, so
                // calling it twice raises OnClose at most once.
                if (!_SerialPort.IsOpen) return;
                try
                {
                    _SerialPort.Close();
                }
                catch { }
                // The device is copied to a local before the field is cleared, so OnClose still
                // receives it.
                var actuallyConnectedDevice = ActuallyConnectedDevice;
                ActuallyConnectedDevice = null;
                if (actuallyConnectedDevice != null) OnClose?.Invoke(actuallyConnectedDevice);
            }
            catch { }
        }

        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

        public List<DeviceBase> GetDevices()
        {
            var ret = new List<DeviceBase>();
            // Under Mono neither the registry path nor the discovery path runs, and the list is
            // empty.
            if (OsUtil.IsRunningOnMono)
            {
                return ret;
            }

            if(FullScan == false)
            { 
                // Not Fully Scanned method:
                // Join available bluetooth ports with biggest count of matching:
                //  - Look for \HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\BTHENUM\{00001101-0000-1000-8000-00805F9B34FB}_LOCALMFG&xxxx\xx&xxxxxxx_xx\Device Parameters
                //     - Parameters Bluetooth_UniqueID contains device address that is corrected with address parsed from BT stack
                //     - COM Port number is used as sign of correct device and GUID is checked if is generic COM port
                //  - Look for \HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\BTHENUM\DEV_\xxxxxxxxxxx\xx&xxxxxxx_xx_xxxxxxxxxxx_xxxxxxxxxxxxxxxxxxxxxxxxxxx
                //      - The key name after the first '_' contains bluetooth device address 

                try
                {
                    var currentControlSet = Registry.LocalMachine.OpenSubKey("SYSTEM")?.OpenSubKey("CurrentControlSet");
                    var bthEnum = currentControlSet?.OpenSubKey("Enum");
                    // A missing Enum or BTHENUM key means no Bluetooth entries, so an empty list
                    // comes back.
                    if (bthEnum == null)
                    {
                        return new List<DeviceBase>();
                    }
                    bthEnum = bthEnum.OpenSubKey("BTHENUM");
                    var addressDevicesPair = new Dictionary<string, string>();
                    var addressNamesPair = new Dictionary<string, string>();

                    if (bthEnum == null)
                    {
                        return new List<DeviceBase>();
                    }

                    // Try to look for DeviceID - COM port pair
                    foreach (var bthEnumKeyName in bthEnum.GetSubKeyNames())
                    {
                        // Key contains device instance identifiers
                        if (bthEnumKeyName.StartsWith("{", StringComparison.Ordinal))
                        {

                            var bthEnumKey = bthEnum.OpenSubKey(bthEnumKeyName);
                            if (bthEnumKey != null)
                            {
                                foreach (var associatedKeyName in bthEnumKey.GetSubKeyNames())
                                {
                                    try
                                    {
                                        var associatedKey = bthEnumKey.OpenSubKey(associatedKeyName);
                                        var deviceParameters = associatedKey?.OpenSubKey("Device Parameters");
                                        if (deviceParameters == null) continue;

                                        // GetValue returns null for a missing value, and ToString
                                        // then throws. The per-key catch skips that entry and the
                                        // scan goes on.
                                        var uniqueID = deviceParameters.GetValue("Bluetooth_UniqueID").ToString();
                                        var portName = deviceParameters.GetValue("PortName").ToString();
                                        var classGuid = associatedKey.GetValue("ClassGUID").ToString();

                                        if (!classGuid.Equals("{4d36e978-e325-11ce-bfc1-08002be10318}", StringComparison.InvariantCultureIgnoreCase)) continue;
                                        
                                        // Keeps the text after the first '#' and before the next
                                        // '_', so "AB#001122AABBCC_X" becomes "001122AABBCC". With
                                        // no '#', IndexOf gives -1 and nothing is removed. With no
                                        // '_', Remove(-1) throws and the catch skips the key.
                                        uniqueID = uniqueID.Remove(0, uniqueID.IndexOf('#') + 1);
                                        uniqueID = uniqueID.Remove(uniqueID.IndexOf('_'));

                                        // A value that is not hexadecimal, or that parses to zero,
                                        // skips the entry.
                                        if (!long.TryParse(uniqueID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var parsedVal) || parsedVal == 0)
                                        {
                                            continue;
                                        }
                                        // Addresses are upper-cased for the join. Add throws on a
                                        // repeated address, and the catch keeps the first port
                                        // found.
                                        addressDevicesPair.Add(uniqueID.ToUpperInvariant(), portName);
                                    }
                                    catch (Exception)
                                    {
                                    }                                
                                }
                            }
                        }
                        else
                        {
                            // Key contains device names
                            try
                            {
                                var keyItem = bthEnum.OpenSubKey(bthEnumKeyName);
                                // Only the first instance subkey is read for FriendlyName. A key
                                // with no subkeys makes the index throw, and the catch skips it.
                                var deviceSubKeyItem = keyItem?.OpenSubKey(keyItem.GetSubKeyNames()[0]);
                                if (deviceSubKeyItem == null) continue;
                                
                                var name = deviceSubKeyItem.GetValue("FriendlyName").ToString();
                                // The address is everything after the first '_' of the key name,
                                // so "DEV_001122AABBCC" gives "001122AABBCC". It is upper-cased to
                                // match the port table.
                                var address = bthEnumKeyName.Remove(0, bthEnumKeyName.IndexOf('_') + 1);
                                addressNamesPair.Add(address.ToUpperInvariant(), name);

                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    
                    // Process information gathered from registry
                    //  - Join on Address Key
                    //  - Join all unneeded information out (group BT keys with friendly names)
                    
                    foreach (var addressDevice in addressDevicesPair)
                    {
                        // Joins each port entry with the name entry of the same address, and a
                        // port without a name is dropped. The result has an empty Identificator
                        // and keeps the default 9600 baud.
                        var found = addressNamesPair.Where(name => addressDevice.Key.Equals(name.Key)).Select(name => new Device_Bluetooth
                        {
                            ParentCommInterface = this,
                            Identificator = "", 
                            Name = name.Value,
                            Port = addressDevice.Value,
                        }).FirstOrDefault();

                        if(found != null){
                            ret.Add(found);
                        }
                    }

                    return ret;
                }
                catch (Exception)
                {
                    return new List<DeviceBase>();
                }
            }
            else
            { 
                // Discovery runs on a pool task so the wait can be bounded. peers is written
                // inside the task and read only after WaitAny reports it finished.
                uint msTimeout = FulScanTimeout_ms;
                BluetoothDeviceInfo[] peers = new BluetoothDeviceInfo[0];
                // For full scan - device list is updated via timeouted system call, because of internal scheduling!
                var bluetoothInfoTask = Task.Run(() =>
                {
                    using (var client = new BluetoothClient())
                    {
                        peers = client.DiscoverDevices(int.MaxValue, true, true ,true, true);// this call is long
                    }
                    return;
                });
                // WaitAny returns -1 on timeout, and the list comes back empty while the
                // uncancelled task keeps running. If discovery throws, the task still counts as
                // finished, peers stays empty and no device is added.
                if (Task.WaitAny(new Task[] { bluetoothInfoTask }, (int)msTimeout) == -1)
                {
                    //Task reading timeouted
                    return new List<DeviceBase>();
                }

                // The searcher, its result collection and each object in it are disposed after use.
                using (var searcher = new ManagementObjectSearcher(new SelectQuery("Win32_SerialPort")))
                using (var results = searcher.Get())
                foreach (var queryObj in results)
                {
                    using (queryObj)
                    if (queryObj is ManagementObject managementObject)
                    {
                        // DeviceID is the port name stored in Port, such as "COM5".
                        var id = managementObject.GetPropertyValue("DeviceID");
                        var pnpIds = (string)managementObject.GetPropertyValue("PNPDeviceID");
                        foreach (var btdev in peers.Where(btdev => btdev.ClassOfDevice.ValueAsInt32 == 0x1f00) // select only peers with the expected class of device
                                        .Select(btdev => new { btdev, addr = btdev.DeviceAddress })          // convert BluetoothInfo to set of {BluetoothInfo, BluetoothAddress}
                                        .Select(e => new { e, addrs = "&" + e.addr + "_" })                  // convert set of {BluetoothInfo, BluetoothAddress} to set of {BluetoothInfo, BluetoothAddress, SubstringForCompareWithWin32SerialPorts}
                                        .Where(e => pnpIds.Contains(e.addrs))                                // select peer only if at pnpIds exist its matching address (substringForCompare must be equal), addrs = "&"+MACAddress AND str1.Contains(addrs) test
                                        .Select(e => new Device_Bluetooth                                    // convert set of {BluetoothInfo, BluetoothAddress, SubstringForCompareWithWin32SerialPorts} to Device_Bluetooth
                                        {
                                            ParentCommInterface = this,
                                            Identificator = "",
                                            Name = e.e.btdev.DeviceName,
                                            Port = (string)id
                                        }))
                            {
                            ret.Add(btdev);
                            // Stops after the first peer matching this serial port, so each port
                            // yields at most one device.
                            break; // only one bt port is needed
                        }
                    }
                }
            return ret;
            }
        }

        public List<CommTarget> GetTargets()
        {
            // Target listing is left to the shared base helper, with this interface passed in.
            return BaseGetTargets(this);
        }

        public bool IsOpen()
        {
            // Reports only the port's state, not whether ActuallyConnectedDevice is set.
            return _SerialPort.IsOpen;
        }

        /// <summary>
        /// Rejects anything but Device_Bluetooth with ErrInvalidParameter. It returns ErrOpened
        /// while a device is connected or the port is already open. A failure opening the port,
        /// such as a bad name or a port in use, comes back as ErrInternalFailed.
        /// </summary>
        public ErrorCode Open(DeviceBase device)
        {
            if (device is Device_Bluetooth deviceBluetooth)
            {
                if(ActuallyConnectedDevice != null)
                {
                    return ErrorCode.ErrOpened;
                }


                try
                {
                    if (!_SerialPort.IsOpen)
                    {
                        _SerialPort.PortName = deviceBluetooth.Port;
                        _SerialPort.BaudRate = deviceBluetooth.Baudrate;
                        _SerialPort.Handshake = Handshake.None;
                        _SerialPort.Open();
                        // Binding the polling thread to this BaseStream lets it end when the port
                        // closes or is reopened.
                        if (OsUtil.IsRunningOnMono) new Thread(MonoReadThread) { IsBackground = true }.Start(_SerialPort.BaseStream);
                    }
                    else
                    {
                        return ErrorCode.ErrOpened;
                    }
                }
                catch (Exception)
                {
                    return ErrorCode.ErrInternalFailed;
                }

                // Asks the device for its descriptor over the open port. On any code but ERR_OK
                // the port is closed again, OnOpen is not raised and that code is returned.
                var ret = GetDeviceDescriptorAndSetProtocolType(this, deviceBluetooth);
                if (ret != ErrorCode.ERR_OK)
                {
                    try
                    {
                        _SerialPort.Close();
                    }
                    catch { }
                    return ret;
                }
                OnOpen?.Invoke(deviceBluetooth);
                return ErrorCode.ERR_OK;
            }

            return ErrorCode.ErrInvalidParameter;
        }

        /// <summary>
        /// The bitstream is built before taking the lock, so packets can be encoded in parallel
        /// while writes go out one at a time.
        /// </summary>
        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            var ret = CreatePacketBitstreamToSend(out var buffer, target, packet, true);
            try
            {
                if (ret == ErrorCode.ERR_OK)
                {
                    // Monitor.Enter sits inside the try, so when encoding fails the finally still
                    // calls Exit without owning the lock. Exit then throws, and the inner catch
                    // absorbs it.
                    Monitor.Enter(_sendSync);
                    if (!_SerialPort.IsOpen)
                    {
                        return ErrorCode.ErrClosed;
                    }
                    _SerialPort.Write(buffer, 0, buffer.Length);
                    // The bytes are already written at this point. A device cleared by a
                    // concurrent close still turns the result into ErrClosed.
                    if (ActuallyConnectedDevice == null) return ErrorCode.ErrClosed;
                }
                else
                {
                    return ret;
                }
                return ErrorCode.ERR_OK;
            }
            catch
            {
                // A write error or timeout goes through the teardown handler, which closes the
                // port and drops subscribers if a device is connected. ErrInternalFailed is then
                // returned.
                OnSerialPortCommunicationError?.Invoke();
                return ErrorCode.ErrInternalFailed;
            }
            finally { try { Monitor.Exit(_sendSync); } catch { }; }
        }
    }
}
