/*
 * Presents a set of communication interfaces as one ICommInterface. GetDevices joins the devices
 * of every member. Open hands a device to the member that equals its ParentCommInterface, and that
 * member becomes the active one for sending, queries and passing on received packets. The Opened
 * flag gates the queries and is cleared when any member raises OnClose. Access-denied requests
 * from the members are routed through this object's own event, and static factory methods build
 * the concrete interface types.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.USB;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.Utils;
using CommunicationLibrary.Communication.Interface.Bluetooth;
using CommunicationLibrary.Communication.Interface.SerialPort;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.UDPmultiConnection;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.Interface
{
    public class UniversalAPIpacketInterface : ICommInterface
    {
        /// <summary>
        /// The member that last opened successfully. It stays set after closing, so Opened, not a
        /// null check, tells whether a connection exists.
        /// </summary>
        ICommInterface ActiveInterface;
        /// <summary>
        /// Set by a successful Open and cleared by Item_OnClose.
        /// </summary>
        bool Opened = false;

        public static USB_APIpacketInterface CreateUSBinterfaceInstance(List<USB_VID_PID> VID_PID)
        {
            return new USB_APIpacketInterface(VID_PID);
        }

        public static COM_Port_APIpacketInterface CreateCOMinterfaceInstance()
        {
            return new COM_Port_APIpacketInterface();
        }

        public static Bluetooth_APIpacketInterface CreateBluetoothInterfaceInstance(bool useFullScan = false)
        {
            // Sets FullScan on the new Bluetooth interface from the argument.
            return new Bluetooth_APIpacketInterface() { FullScan = useFullScan };
        }

        public static EthUDP_APIpacketInterface CreateEthUDP_DPSTP_InterfaceInstance(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            return new EthUDP_APIpacketInterface(eth_DPSTPdeviceFinder);
        }

        public static MultiEthUDP_APIpacketInterface CreateMultiEthUDP_APIpacketInterface(Eth_MultiDPSTPoverUDP eth_MultiDPSTPoverUDP)
        {
            return new MultiEthUDP_APIpacketInterface(eth_MultiDPSTPoverUDP);
        }

        public static EthTCP_APIpacketInterface CreateEthTCP_APIpacketInterface(Eth_DPSTPdeviceFinder eth_DPSTPdeviceFinder)
        {
            return new EthTCP_APIpacketInterface(eth_DPSTPdeviceFinder);
        }

        List<ICommInterface> Interfaces = new List<ICommInterface>();
        object InterfacesListLock = new object();

        /// <summary>
        /// Hooks each member's close and access-denied events so they are re-raised through this
        /// object.
        /// </summary>
        public UniversalAPIpacketInterface(List<ICommInterface> ifaces)
        {
            Interfaces.AddRange(ifaces);
            foreach (var item in Interfaces)
            {
                item.OnClose += Item_OnClose;
                item.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
            }
        }

        /// <summary>
        /// Events are hooked before the members join the list, and both happen under the lock.
        /// </summary>
        public void InterfacesAdd(List<ICommInterface> ifaces)
        {
            lock (InterfacesListLock)
            {
                foreach (var item in ifaces)
                {
                    item.OnClose += Item_OnClose;
                    item.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                }
                Interfaces.AddRange(ifaces);
            }
        }

        public void InterfaceAdd(ICommInterface iface)
        {
            lock (InterfacesListLock)
            {
                iface.OnClose += Item_OnClose;
                iface.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                Interfaces.Add(iface);
            }
        }

        /// <summary>
        /// Events are unhooked even when iface is not in the list; the return value tells whether
        /// it was removed.
        /// </summary>
        public bool InterfaceRemove(ICommInterface iface)
        {
            lock (InterfacesListLock)
            {
                iface.OnClose -= Item_OnClose;
                iface.OnOpeningAccessDeniedEvent -= APIpacketInterface_OnOpeningAccessDenied;
                return Interfaces.Remove(iface);
            }
        }

        /// <summary>
        /// Indices at or past Count are ignored.
        /// </summary>
        public void InterfaceRemoveAt(int index)
        {
            lock (InterfacesListLock)
            {
                if (index < Interfaces.Count)
                {
                    Interfaces[index].OnClose -= Item_OnClose;
                    Interfaces[index].OnOpeningAccessDeniedEvent -= APIpacketInterface_OnOpeningAccessDenied;
                    Interfaces.RemoveAt(index);
                }
            }
        }

        public void InterfaceRemoveAll()
        {
            lock (InterfacesListLock)
            {
                foreach (var item in Interfaces)
                {
                    item.OnClose -= Item_OnClose;
                    item.OnOpeningAccessDeniedEvent -= APIpacketInterface_OnOpeningAccessDenied;
                }
                Interfaces.Clear();
            }
        }

        public int InterfacesCount()
        {
            lock (InterfacesListLock)
            {
                return Interfaces.Count;
            }
        }

        /// <summary>
        /// Reacts to a close from any member, not only the active one. The try/catch covers a null
        /// ActiveInterface, which is the case while no Open has succeeded.
        /// </summary>
        private void Item_OnClose(object sender)
        {
            Opened = false;
            try
            {
                ActiveInterface.OnDataPacketReceived -= ActiveInterface_OnDataPacketReceived;
            }
            catch { }
            // Exceptions from OnClose subscribers are not caught here.
            OnClose?.Invoke(sender);
        }

        public event DlgOnDataPacketReceived OnDataPacketReceived;
        public event DlgOnClose OnClose;

        /// <summary>
        /// Without a subscriber the answer is ERR_CMD_ACCESS_DENIED; otherwise the subscriber's
        /// answer is returned to the asking member.
        /// </summary>
        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            if (OnOpeningAccessDeniedEvent == null)
                return ErrorCode.ERR_CMD_ACCESS_DENIED;
            return OnOpeningAccessDeniedEvent(target);
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        /// <summary>
        /// Closes only the active member. Opened is cleared when that member raises OnClose.
        /// </summary>
        public void Close()
        {
            ActiveInterface?.Close();
        }

        public DeviceBase GetConnectedDevice()
        {
            // Returns null until an Open succeeds, and again after any member closes.
            if (!Opened)
                return null;
            return ActiveInterface.GetConnectedDevice();
        }

        /// <summary>
        /// Open later matches a device by its ParentCommInterface, so a device passed to Open must
        /// point at one of the members.
        /// </summary>
        public List<DeviceBase> GetDevices()
        {
            List<DeviceBase> retvals = new List<DeviceBase>();
            lock (InterfacesListLock)
            {
                foreach (var item in Interfaces)
                {
                    retvals.AddRange(item.GetDevices());
                }
            }
            return retvals;
        }

        /// <summary>
        /// 0 is returned while not opened.
        /// </summary>
        public ushort GetPacketID()
        {
            if (!Opened)
                return 0;
            return ActiveInterface.GetPacketID();
        }

        public List<CommTarget> GetTargets()
        {
            // Null, not an empty list, while not opened.
            if (!Opened)
                return null;
            return ActiveInterface?.GetTargets();
        }

        public bool IsOpen()
        {
            if (!Opened)
                return false;
            return ActiveInterface?.IsOpen() ?? false;
        }

        /// <summary>
        /// Only members that Equals matches against device.ParentCommInterface are tried, and a
        /// null device or ParentCommInterface throws. The first member that opens successfully
        /// becomes active and the search stops. With no match the result is ErrInternalFailed. If
        /// the matching members fail, the last failure code is returned and the earlier active
        /// member and Opened are left as they were.
        /// </summary>
        public ErrorCode Open(DeviceBase device)
        {
            ErrorCode err = ErrorCode.ErrInternalFailed;
            lock (InterfacesListLock)
            {
                foreach (var item in Interfaces)
                {
                    if (device.ParentCommInterface.Equals(item))
                    {
                        err = item.Open(device);
                        if (err == ErrorCode.ERR_OK)
                        {
                            // Subscribing here forwards received packets; the subscription is
                            // removed in Item_OnClose and from an interface opened before, so
                            // reopening does not add a second handler.
                            if (ActiveInterface != null)
                                ActiveInterface.OnDataPacketReceived -= ActiveInterface_OnDataPacketReceived;
                            ActiveInterface = item;
                            ActiveInterface.OnDataPacketReceived += ActiveInterface_OnDataPacketReceived;
                            Opened = true;
                            break;
                        }
                    }
                }
            }

            return err;
        }

        private void ActiveInterface_OnDataPacketReceived(CommunicationLibrary.Communication.General.Target.CommTarget target, API_packet packet)
        {
            OnDataPacketReceived?.Invoke(target, packet);
        }

        /// <summary>
        /// ErrClosed while not opened; otherwise the active member sends the packet.
        /// </summary>
        public ErrorCode SendPacket(CommunicationLibrary.Communication.General.Target.CommTarget target, CommunicationLibrary.Communication.PacketLayer.Packet.API_packet packet)
        {
            if (!Opened)
                return ErrorCode.ErrClosed;
            if (ActiveInterface == null)
                return ErrorCode.ErrInternalFailed;
            return ActiveInterface.SendPacket(target, packet);
        }
    }
}
