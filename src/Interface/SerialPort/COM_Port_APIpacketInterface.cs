using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;
using CommunicationLibrary.Communication.Utils.OsUtil;

namespace CommunicationLibrary.Communication.Interface.SerialPort
{
    /// <summary>
    /// Rozhraní objevuje fyzické COM porty v počítači. Pokud je navázáno připojení,
    /// zprostředkovává výměnu dat.
    /// </summary>
    public class COM_Port_APIpacketInterface : APIpacketInterface_Base<Device_COMport>, ICommInterface
    {
        //Timeout časovač pro operace seriového portu - čekání, než se data naberou nebo odešlou
        private const int SerialPortTimeout = 500;

        /// <summary>
        /// One SerialPort instance serves every open/close cycle; only its name and baud rate
        /// change on each Open.
        /// </summary>
        private readonly System.IO.Ports.SerialPort _SerialPort;
        PacketReceiver packetReceiverHandle;

        /// <summary>
        /// Událost vyvolaná, když dojde k nějaké chybě v komunikaci COM portu
        /// </summary>
        public event DlgOnSerialPortCommunicationError OnSerialPortCommunicationError;

        /// <summary>
        /// Delegát události hlášení chyb na COM portu
        /// </summary>
        public delegate void DlgOnSerialPortCommunicationError();

        /// <summary>
        /// Událost OnDataPacketReceived  - synchronizace COM Portu
        /// </summary>
        event DlgOnDataPacketReceived _OnDataPacketReceived;
        /// <summary>
        /// Událost volaná, když je přijat datový paket.
        /// </summary>
        public event DlgOnDataPacketReceived OnDataPacketReceived
        {
            add
            {
                lock (_OnDataPacketReceivedLock)
                {
                    // A handler already in the invocation list is not added again, so subscribing
                    // twice still gives a single call per packet.
                    if ((_OnDataPacketReceived == null) || !_OnDataPacketReceived.GetInvocationList().Contains(value))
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

        /// <summary>
        /// Událost volaná, když je zařízení zavřeno.
        /// </summary>
        public event DlgOnClose OnClose;

        /// <summary>
        /// Událost volaná, když je zařízení otevřeno.
        /// </summary>
        public event DlgOnOpen OnOpen;

        /// <summary>
        /// Metoda volaná, když je otevření přístupu k portu zakázáno
        /// </summary>
        /// <param name="target">cíl</param>
        ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            // A subscriber can replace the default access-denied result; with none,
            // ERR_CMD_ACCESS_DENIED is returned.
            if (OnOpeningAccessDeniedEvent != null) return (OnOpeningAccessDeniedEvent(target));
            return (ErrorCode.ERR_CMD_ACCESS_DENIED);
        }

        /// <summary>
        /// Událost vytvořná, když došlo k přístupu na nepovolený přístup na port
        /// </summary>
        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        /// <summary>
        /// Serialises writes so that packet bitstreams from different threads do not interleave on
        /// the wire.
        /// </summary>
        readonly object _sendSync = new object();          //synchronizační objekt pro odesílání

        object _OnDataPacketReceivedLock = new object();  //zámek pro událost

        /// <summary>
        /// Rozhraní pro APP komunikaci pro COM PORT
        /// </summary>
        public COM_Port_APIpacketInterface()
        {
            packetReceiverHandle = new PacketReceiver();
            packetReceiverHandle.OnPacketReceived += PacketReceiverHandle_OnPacketReceived;
            // The class subscribes to its own error event, so the cleanup below always runs when
            // SendPacket raises it.
            OnSerialPortCommunicationError += ComPort_OnSerialPortCommunicationError;

            _SerialPort = new System.IO.Ports.SerialPort
            {
                ReadTimeout = SerialPortTimeout,
                WriteTimeout = SerialPortTimeout
            };
            _SerialPort.DataReceived += _SerialPort_DataReceived;
            OnOpeningAccessDenied += APIpacketInterface_OnOpeningAccessDenied;
        }

        /// <summary>
        /// Metoda volaná, když přijde nějaký vstup na seriový COM PORT
        /// </summary>
        /// <param name="sender">Od koho přišel signál</param>
        /// <param name="e">Použité argumenty</param>
        private void _SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            Int32 BytesToRead;
            Byte b;

            // Reads only the count present when the event fires; bytes that arrive later are left
            // for the next DataReceived call.
            BytesToRead = _SerialPort.BytesToRead;

            for (int i = 0; i < BytesToRead; i++)
            {
                // Bytes go to the decoder one at a time, in arrival order, so packet framing
                // depends on that order being kept.
                b = (Byte)_SerialPort.ReadByte();
                packetReceiverHandle.ReceivingProcessDecodingInputStream(b);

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
                while (_SerialPort.BaseStream == stream)
                {
                    if (_SerialPort.BytesToRead > 0)
                    {
                        _SerialPort_DataReceived(_SerialPort, null);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(5);
                    }
                }
            }
            catch
            {
                // The port was closed: BaseStream throws and the thread ends.
            }
        }

        /// <summary>
        /// Metoda volaná, když je přijat paket. Převede ho na API paket a předá dál.
        /// </summary>
        /// <param name="packet"></param>
        private void PacketReceiverHandle_OnPacketReceived(object packet)
        {
            TranslateToAPIpacket(packet, this, out CommTarget target, out API_packet API_packet);
            if ((target != null) && (API_packet != null))
            {
                // Invoked on the serial port's event thread, not the caller's.
                _OnDataPacketReceived?.Invoke(target, API_packet);  //událost asynchronní
            }
        }

        /// <summary>
        /// Metoda zpracovávající chybová data od COM portu
        /// </summary>
        private void ComPort_OnSerialPortCommunicationError()
        {
            // With no device recorded as connected, the port is left as it is and no OnClose is
            // raised.
            if (ActuallyConnectedDevice == null) return;

            try
            {
                if (_SerialPort.IsOpen)
                {
                    _SerialPort.Close();                                    //zkusí se seriový port uzavřít  
                }
            }
            catch
            {
                //Neprovede se nic. Je jedno, jestli nastane chyba nebo ne - budou se pro jistotu uvolňovat handly
            }

            OnClose?.Invoke(ActuallyConnectedDevice);                       //volá se událost OnClose, indikující, že se COM port zavřel
            ActuallyConnectedDevice = null;
            // Clears every packet subscriber, so listeners have to resubscribe after an
            // error-driven close.
            lock (_OnDataPacketReceivedLock)
            {
                _OnDataPacketReceived = null;
            }
        }

        /// <summary>
        /// Uzavření seriového portu
        /// </summary>
        public void Close()
        {
            try
            {
                // If the port is already closed nothing happens, not even clearing
                // ActuallyConnectedDevice.
                if (!_SerialPort.IsOpen) return;
                try
                {
                    _SerialPort.Close();
                }
                catch
                {
                    // A port that fails to close (e.g. unplugged) still ends the connection below.
                }
                // The device is copied and the field cleared before OnClose, so handlers already
                // see the interface as disconnected.
                Device_COMport d = ActuallyConnectedDevice;
                ActuallyConnectedDevice = null;
                if (d != null) OnClose?.Invoke(d);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Metoda, která poskytne data o aktuálně otevřeném zařízení
        /// </summary>
        /// <returns>Zařízení seriového portu nebo null, pokud žádné není připojeno</returns>
        public DeviceBase GetConnectedDevice()
        {
            return ActuallyConnectedDevice;
        }

        /// <summary>
        /// Získání seznamu virtuálních seriových portů v systému
        /// </summary>
        /// <returns>List objevených portů v systému. Nemusí se nutně jednat o dostupné porty.</returns>
        public List<DeviceBase> GetDevices()
        {
            List<DeviceBase> _device_list = new List<DeviceBase>();

            string[] comPorts = System.IO.Ports.SerialPort.GetPortNames();
            foreach (string port in comPorts)
            {
                Device_COMport d = new Device_COMport
                {
                    ParentCommInterface = this,
                    Name = port,
                    Port = port,
                    Identificator = ""
                };

                _device_list.Add(d);
            }
            return (_device_list);
        }

        /// <summary>
        /// Metoda poskytující seznam všech dostupných cílů v rámci COM Portu
        /// </summary>
        /// <returns>Nalezené cíle v systému COM PORTU</returns>
        public List<CommTarget> GetTargets()
        {
            return BaseGetTargets(this);
        }

        /// <summary>
        /// Zjištění, zda je seriový port otevřený
        /// </summary>
        /// <returns>True, pokud je port otevřený</returns>
        public bool IsOpen()
        {
            return (_SerialPort.IsOpen);
        }

        /// <summary>
        /// Otevření seriového portu daného zařízení.
        /// </summary>
        /// <param name="device">Zařízení s určujícím hash - pro COM port je to COM port</param>
        /// <returns>OK pokud se podaří port úspěšně otevřít, jinak chyba</returns>
        public ErrorCode Open(DeviceBase device)
        {
            Device_COMport dev = device as Device_COMport;
            if (dev != null)
            {
                // Only one device per interface; a second Open without Close is refused.
                if (ActuallyConnectedDevice != null) return ErrorCode.ErrOpened;

                try
                {
                    if (!_SerialPort.IsOpen)
                    {
                        _SerialPort.PortName = dev.Port;
                        _SerialPort.BaudRate = dev.Baudrate;
                        _SerialPort.Handshake = Handshake.None;
                        _SerialPort.Open();
                        if (OsUtil.IsRunningOnMono) new System.Threading.Thread(MonoReadThread) { IsBackground = true }.Start(_SerialPort.BaseStream);
                    }
                    else return ErrorCode.ErrOpened;
                }
                catch (Exception)
                {
                    return (ErrorCode.ErrInternalFailed);
                }

                // The port must be open before this call because the descriptor is fetched over
                // it. On failure the port is closed again so a later Open can retry.
                ErrorCode err1 = GetDeviceDescriptorAndSetProtocolType(this, dev);   //Získání CCID DESCRIPTORU
                if (err1 !=
                    ErrorCode.ERR_OK)
                {
                    try
                    {
                        _SerialPort.Close();
                    }
                    catch
                    {
                    }
                    return (err1);
                }

                if (OnOpen != null) OnOpen(dev);    //volá se událost OnOpen, indikující že je seriový port otevřený
                return (ErrorCode.ERR_OK);
            }
            return (ErrorCode.ErrInvalidParameter);
        }

        /// <summary>
        /// Metoda určená k odeslání paketu dat 
        /// </summary>
        /// <param name="target">Cíl</param>
        /// <param name="packet">Zprávový paket</param>
        /// <returns>Chybový kód operace.</returns>
        public ErrorCode SendPacket(CommTarget target, API_packet packet)
        {
            Byte[] buf;
            // The bitstream is built before the lock is taken, so encoding does not block other
            // senders.
            ErrorCode err = CreatePacketBitstreamToSend(out buf, target, packet, true);

            try
            {

                if (err == ErrorCode.ERR_OK)
                {
                    // Taken only on the ERR_OK path. On the other path the Exit in finally throws
                    // SynchronizationLockException, which the empty catch swallows.
                    System.Threading.Monitor.Enter(_sendSync);

                    if (!_SerialPort.IsOpen) return (ErrorCode.ErrClosed);

                    _SerialPort.Write(buf, 0, buf.Length);

                    // A close during the write clears the device, so the write is reported as
                    // closed instead of OK.
                    if (ActuallyConnectedDevice == null) return (ErrorCode.ErrClosed);      //pokud se vyprázdní ActuallyConnectedDevice, znamená to, že jsme ukončili spojení
                }
                else return (err);
 
                return (ErrorCode.ERR_OK);
            }
            catch
            {
                if (OnSerialPortCommunicationError != null)
                {
                    // Any write failure, including a timeout after SerialPortTimeout ms, closes
                    // the port and raises OnClose through the self-subscribed handler.
                    OnSerialPortCommunicationError();
                    //force port close after error
                }
                return (ErrorCode.ErrInternalFailed);
            }
            finally
            {
                try
                {
                    System.Threading.Monitor.Exit(_sendSync);
                }
                catch
                {
                }
            }
        }
    }
}
