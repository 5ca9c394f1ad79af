/*
 * Keeps one base communication interface plus extra interfaces opened on demand, so several
 * devices can be connected at once through one object. The first Open uses the base interface, and
 * later Opens build a new interface that matches the device's type; the ones that open
 * successfully join InterfaceList, where index 0 is always the base. Open, close and query calls
 * read InterfaceList under InterfaceListLock. The list forms of Open and GetTargets start one
 * background thread per device, collect results into an array by index and wait on a Rendezvous
 * before returning. Close and access-denied events from the pooled interfaces are re-raised
 * through this pool's own events.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.Interface.Bluetooth;
using CommunicationLibrary.Communication.Interface.Ethernet.TCP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.UDPmultiConnection;
using CommunicationLibrary.Communication.Interface.SerialPort;
using CommunicationLibrary.Communication.Interface.USB;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.Utils.ThreadSynchronization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CommunicationLibrary.Communication.Interface
{
    public class APIpacketInterface_pool
    {
        /// <summary>
        /// The interface used for the first device. It sits at index 0 of InterfaceList and is
        /// closed, but never removed, by the Close methods.
        /// </summary>
        ICommInterface BaseInterface;

        public event DlgOnClose OnClose;

        /// <summary>
        /// Re-raises a close event from any pooled interface. Exceptions thrown by subscribers are
        /// caught, so they do not reach the interface that is closing.
        /// </summary>
        private void CommInterface_OnClose(object sender)
        {
            try
            {
                OnClose?.Invoke(sender);
            }
            catch { }
        }

        public event DlgOnOpeningAccessDenied OnOpeningAccessDeniedEvent;

        /// <summary>
        /// With no subscriber the opening is refused with ERR_CMD_ACCESS_DENIED. Otherwise the
        /// subscriber's answer is passed back to the interface that asked; with several subscribers
        /// the last one's return value is used, as for any C# delegate with a result.
        /// </summary>
        private ErrorCode APIpacketInterface_OnOpeningAccessDenied(CommTarget target)
        {
            if (OnOpeningAccessDeniedEvent == null)
                return ErrorCode.ERR_CMD_ACCESS_DENIED;
            return OnOpeningAccessDeniedEvent(target);
        }

        /// <summary>
        /// Guards InterfaceList and the base interface. Worker threads take it briefly through Open
        /// and GetTargets, so a method must not hold it while it waits on those threads.
        /// </summary>
        object InterfaceListLock = new object();
        List<ICommInterface> InterfaceList = new List<ICommInterface>();

        /// <summary>
        /// Hooks the base interface's events and puts it at index 0. Both Close loops stop before
        /// index 0, and that is what keeps the base apart from the extra interfaces.
        /// </summary>
        public APIpacketInterface_pool(ICommInterface BaseInterface)
        {
            this.BaseInterface = BaseInterface;
            this.BaseInterface.OnClose += CommInterface_OnClose;
            this.BaseInterface.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
            InterfaceList.Add(this.BaseInterface);
        }

        /// <summary>
        /// Device discovery is delegated to the base interface only; the extra interfaces are not
        /// asked.
        /// </summary>
        public List<DeviceBase> GetDevices()
        {
            List<DeviceBase> ret;
            lock (InterfaceListLock)
            {
                ret = BaseInterface.GetDevices();
            }
            return ret;
        }

        public ErrorCode Open(DeviceBase device)
        {
            // The base interface takes the first device. Once it is open, each further device gets
            // its own interface below, which is created and opened outside the lock, so other pool
            // calls are not held up while it opens.
            lock (InterfaceListLock)
            {
                if (!BaseInterface.IsOpen())
                    return BaseInterface.Open(device);
            }

            // Stays ErrInternalFailed when the device matches none of the types below.
            ErrorCode err = ErrorCode.ErrInternalFailed;
            ICommInterface ifc = null;
            if (device is Device_USB)
            {
                Device_USB _dev = device as Device_USB;
                // The new USB interface is limited to this device's own VID/PID pair.
                ifc = new USB_APIpacketInterface(new List<USB_VID_PID>() { new USB_VID_PID(_dev.VID, _dev.PID) });
                ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                device.ParentCommInterface = ifc;
                err = ifc.Open(device);
            }
            else if (device is Device_EthernetUDP)
            {
                // Built with a null device finder; the device is passed straight to Open.
                ifc = new Ethernet.UDP.EthUDP_APIpacketInterface(null);
                ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                device.ParentCommInterface = ifc;
                err = ifc.Open(device);
            }
            else if (device is Device_EthernetTCP)
            {
                ifc = new EthTCP_APIpacketInterface(null);
                ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                device.ParentCommInterface = ifc;
                err = ifc.Open(device);
            }
            else if (device is Device_COMport)
            {
                ifc = new COM_Port_APIpacketInterface();
                ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                device.ParentCommInterface = ifc;
                err = ifc.Open(device);
            }
            else if (device is Device_Bluetooth)
            {
                ifc = new Bluetooth_APIpacketInterface();
                ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                device.ParentCommInterface = ifc;
                err = ifc.Open(device);
            }
            else if (device is Device_MultiEthernetUDP)
            {
                // A multi-connection UDP device must already point at a
                // MultiEthUDP_APIpacketInterface. A child interface is created from its
                // EthMultiDPSTPoverUDP and the device is then repointed at that child. Without
                // such a parent the result is ErrNullReference.
                Communication.Interface.Ethernet.UDP.UDPmultiConnection.MultiEthUDP_APIpacketInterface _intrf = device.ParentCommInterface as Communication.Interface.Ethernet.UDP.UDPmultiConnection.MultiEthUDP_APIpacketInterface;
                if (_intrf != null)
                {
                    ifc = _intrf.EthMultiDPSTPoverUDP.CreateChildInterface();
                    ifc.OnOpeningAccessDeniedEvent += APIpacketInterface_OnOpeningAccessDenied;
                    device.ParentCommInterface = ifc;
                    err = ifc.Open(device);
                }
                else
                {
                    err = ErrorCode.ErrNullReference;
                }
            }
            // OnClose is hooked for any interface created above, even one whose Open failed and
            // that is therefore never added to the list.
            if (ifc != null)
                ifc.OnClose += CommInterface_OnClose;
            // Only interfaces that opened successfully join the list, so Close, IsOpen and
            // GetTargets never see failed ones.
            if (err == ErrorCode.ERR_OK)
            {
                lock (InterfaceListLock)
                {
                    InterfaceList.Add(ifc);
                }
            }
            return err;
        }

        /// <summary>
        /// Per-call state shared with worker threads; OpeningCallLock lets one Open(list) call at a
        /// time use the array and rendezvous.
        /// </summary>
        ErrorDeviceResult[] OpeningResults = null;
        object OpeningResultsLock = new object();
        Rendezvous OpeningRendezvous = null;
        object OpeningCallLock = new object();

        /// <summary>
        /// Opens each device on its own background thread, with all threads calling Open(device) at
        /// the same time. Result i belongs to devices[i] because each thread writes to the slot of
        /// its loop index. A null entry yields ErrInternalFailed, so [A, B, null] gives three
        /// results in that order, the third being ErrInternalFailed. OpeningCallLock is separate
        /// from InterfaceListLock, so the workers can still take that lock while this thread waits.
        /// </summary>
        public List<ErrorDeviceResult> Open(List<DeviceBase> devices)
        {
            int loopIndex = 0;
            lock (OpeningCallLock)
            {
                OpeningResults = new ErrorDeviceResult[devices.Count];
                OpeningRendezvous = new Rendezvous();
                foreach (DeviceBase item in devices)
                {
                    System.Threading.Thread _thread = new System.Threading.Thread(this.DeviceOpenThreadStart);
                    _thread.IsBackground = true;
                    _thread.Name = "Thread: Opening device " + loopIndex + " " + item?.Name;
                    // MarkStart is called before Start, so each worker is registered with the
                    // rendezvous before it can call MarkFinish.
                    OpeningRendezvous.MarkStart();
                    _thread.Start(new InterfacePoolThreadStartParam(item, OpeningRendezvous, loopIndex));
                    loopIndex++;
                }

                OpeningRendezvous.Wait();
                var _results = System.Linq.Enumerable.ToList(OpeningResults);
                // The array is cleared once copied; the next call allocates a fresh one.
                OpeningResults = null;
                return _results;
            }
        }

        /// <summary>
        /// Worker for Open(list). It opens one device, stores the result at its index and then
        /// signals the rendezvous. The parameter must be an InterfacePoolThreadStartParam.
        /// </summary>
        private void DeviceOpenThreadStart(object param)
        {
            InterfacePoolThreadStartParam sp_param = param as InterfacePoolThreadStartParam;
            ErrorCode _result = ErrorCode.ErrInternalFailed;
            if (sp_param.device != null)
            {
                _result = this.Open(sp_param.device);
            }

            ErrorDeviceResult res = new ErrorDeviceResult(sp_param.device, _result);

            lock (OpeningResultsLock)
            {
                this.OpeningResults[sp_param.OpeningResultIndex] = res;
            }

            // MarkFinish comes after the result is written, so the caller that waits reads a
            // filled slot.
            sp_param.randezvous.MarkFinish();
        }

        /// <summary>
        /// Closes every open extra interface, going from the end backwards so that RemoveAt does
        /// not shift entries still to be visited. Extra interfaces that are already closed stay in
        /// the list. The base is closed last and is not removed. The result is ERR_OK in all cases.
        /// </summary>
        public ErrorCode Close()
        {
            lock (InterfaceListLock)
            {
                for (int i = InterfaceList.Count - 1; i > 0; i--)
                {
                    if (InterfaceList[i].IsOpen())
                    {
                        InterfaceList[i].Close();
                        InterfaceList[i].OnOpeningAccessDeniedEvent -= APIpacketInterface_OnOpeningAccessDenied;
                        InterfaceList.RemoveAt(i);
                    }
                }
                if (BaseInterface.IsOpen())
                    BaseInterface.Close();
            }

            return ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Looks for the extra interface connected to this device; if none matches, the base
        /// interface is closed only when it is open and holds this device.
        /// </summary>
        public ErrorCode Close(DeviceBase device)
        {
            if (device == null)
                return ErrorCode.ErrNullReference;

            lock (InterfaceListLock)
            {
                // Extra interfaces are checked whether open or not, from the end, and only the
                // first whose connected device equals this one is closed and removed.
                for (int i = InterfaceList.Count - 1; i > 0; i--)
                {
                    if (device.Equals(InterfaceList[i].GetConnectedDevice()))
                    {
                        InterfaceList[i].Close();
                        InterfaceList[i].OnOpeningAccessDeniedEvent -= APIpacketInterface_OnOpeningAccessDenied;
                        InterfaceList.RemoveAt(i);
                        return ErrorCode.ERR_OK;
                    }
                }
                if (BaseInterface.IsOpen() && device.Equals(BaseInterface.GetConnectedDevice()))
                {
                    BaseInterface.Close();
                    return ErrorCode.ERR_OK;
                }
            }
            // Neither an extra interface nor the open base holds the device.
            return ErrorCode.ErrNotAvailable;
        }

        /// <summary>
        /// A null target gives ErrNullReference; otherwise the target's device is closed.
        /// </summary>
        public ErrorCode Close(CommTarget Target)
        {
            if (Target == null)
                return ErrorCode.ErrNullReference;

            return Close(Target.Device);
        }

        /// <summary>
        /// Closes devices one at a time in list order, giving one result per entry, repeated
        /// entries included.
        /// </summary>
        public List<ErrorDeviceResult> Close(List<DeviceBase> devices)
        {
            List<ErrorDeviceResult> _ret = new List<ErrorDeviceResult>();
            foreach (var item in devices)
            {
                var _err = Close(item);
                ErrorDeviceResult _res = new ErrorDeviceResult(item, _err);
                _ret.Add(_res);
            }

            return _ret;
        }

        /// <summary>
        /// Several targets can share one device, so the devices are first de-duplicated and each is
        /// closed once; every target then takes its device's result. Example: targets A1 and A2 on
        /// device A and B1 on device B give two Close calls and three results, with A1 and A2
        /// sharing A's code.
        /// </summary>
        public List<ErrorTargetResult> Close(List<CommTarget> targets)
        {
            List<ErrorTargetResult> _ret = new List<ErrorTargetResult>();
            List<ErrorDeviceResult> _results = new List<ErrorDeviceResult>();
            List<DeviceBase> _devlist = new List<DeviceBase>();
            foreach (var tr in targets)
            {
                if (!_devlist.Contains(tr.Device))
                    _devlist.Add(tr.Device);
                _ret.Add(new ErrorTargetResult(tr, ErrorCode.ErrInternalFailed));
            }

            foreach (var dev in _devlist)
            {
                var _err = Close(dev);
                ErrorDeviceResult _res = new ErrorDeviceResult(dev, _err);
                _results.Add(_res);
            }

            for (int i = 0; i < _ret.Count; i++)
            {
                for (int y = 0; y < _results.Count; y++)
                {
                    // The static Equals is used so that a null device compares without throwing.
                    if (Equals(_ret[i].target.Device, _results[y].device))
                        _ret[i].error = _results[y].error;
                }
            }

            return _ret;
        }

        /// <summary>
        /// Includes the base interface. Interfaces that are closed or report no device are skipped.
        /// </summary>
        public List<DeviceBase> GetConnectedDevices()
        {
            List<DeviceBase> _ret = new List<DeviceBase>();

            lock(InterfaceListLock)
            {
                foreach (var ifc in InterfaceList)
                {
                    if (ifc.IsOpen())
                    {
                        var dev = ifc.GetConnectedDevice();
                        if (dev != null)
                            _ret.Add(dev);
                    }
                }
            }

            return _ret;
        }

        /// <summary>
        /// A null device gives an empty list. Finds the first open interface connected to this
        /// device and asks it for targets after the lock is released. An interface whose check
        /// throws, for example because its connected device is null, is skipped. No match gives an
        /// empty list.
        /// </summary>
        public List<CommTarget> GetTargets(DeviceBase device)
        {
            List<CommTarget> ret = new List<CommTarget>();
            if (device == null)
                return ret;

            ICommInterface ifc = null;
            lock (InterfaceListLock)
            {
                foreach (var iface in InterfaceList)
                {
                    try
                    {
                        if (iface.IsOpen() && iface.GetConnectedDevice().Equals(device))
                        { ifc = iface; break; }
                    }
                    catch { }
                }
            }

            if (ifc != null)
                ret = ifc.GetTargets();
            return ret;
        }

        /// <summary>
        /// Gathers targets for several devices in parallel, one thread per device, and joins them
        /// in input order. A null list or a null entry adds nothing. It has its own call lock and
        /// result fields, so it can run alongside GetTargets() without the two sharing arrays.
        /// </summary>
        public List<CommTarget> GetTargets(List<DeviceBase> devices)
        {
            List<CommTarget> ret = new List<CommTarget>();
            if (devices == null)
                return ret;

            // Callers pass here one at a time, because the results array and the rendezvous are
            // fields shared by each call.
            lock (GetMultipleTargetsCallLock)
            {
                GetMultipleTargetsResults = new ErrorTargetsResult[devices.Count];
                GetMultipleTargetsRendezvous = new Rendezvous();
                int loopIndex = 0;
                foreach (var item in devices)
                {
                    System.Threading.Thread _thread = new System.Threading.Thread(DeviceGetMultipleTargetThreadStart);
                    _thread.IsBackground = true;
                    _thread.Name = "Thread: Get device targets " + loopIndex + " " + item?.Name;
                    GetMultipleTargetsRendezvous.MarkStart();
                    _thread.Start(new InterfacePoolThreadStartParam(item, GetMultipleTargetsRendezvous, loopIndex));
                    loopIndex++;
                }

                GetMultipleTargetsRendezvous.Wait();
                var _results = System.Linq.Enumerable.ToList(GetMultipleTargetsResults);
                GetMultipleTargetsResults = null;
                foreach (ErrorTargetsResult results in _results)
                    ret.AddRange(results.targets);
                return ret;
            }
        }

        /// <summary>
        /// State for GetTargets(List) only. It is kept apart from the GetAllTargets fields so the
        /// two methods do not overwrite each other's results.
        /// </summary>
        ErrorTargetsResult[] GetMultipleTargetsResults = null;
        object GetMultipleTargetsResultsLock = new object();
        Rendezvous GetMultipleTargetsRendezvous = null;
        object GetMultipleTargetsCallLock = new object();

        /// <summary>
        /// Worker for GetTargets(List). It stores the device's targets at its index and signals the
        /// rendezvous; the stored code is always ERR_OK.
        /// </summary>
        private void DeviceGetMultipleTargetThreadStart(object param)
        {
            InterfacePoolThreadStartParam sp_param = param as InterfacePoolThreadStartParam;
            ErrorCode _result = ErrorCode.ErrInternalFailed;
            var _targets = new List<CommTarget>();
            if (sp_param.device != null)
            {
                _targets = this.GetTargets(sp_param.device);
            }

            _result = ErrorCode.ERR_OK;
            ErrorTargetsResult res = new ErrorTargetsResult(_targets, _result);

            lock (GetMultipleTargetsResultsLock)
            {
                this.GetMultipleTargetsResults[sp_param.OpeningResultIndex] = res;
            }

            sp_param.randezvous.MarkFinish();
        }

        /// <summary>
        /// Returns the targets of every open, connected interface. Devices are collected under
        /// InterfaceListLock, which is released before the workers start. Each worker's
        /// GetTargets(device) takes that lock, so holding it through Wait would keep the workers
        /// from finishing.
        /// </summary>
        public List<CommTarget> GetTargets()
        {
            List<DeviceBase> _devlist = new List<DeviceBase>();
            lock (InterfaceListLock)
            {
                foreach (var ifc in InterfaceList)
                {
                    if (ifc.IsOpen())
                    {
                        var dev = ifc.GetConnectedDevice();
                        if (dev != null)
                            _devlist.Add(dev);
                    }
                }
            }

            lock (GetAllTargetsCallLock)
            {
                GetAllTargetsResults = new ErrorTargetsResult[_devlist.Count];
                GetAllTargetsRendezvous = new Rendezvous();
                int loopIndex = 0;
                foreach (var item in _devlist)
                {
                    System.Threading.Thread _thread = new System.Threading.Thread(DeviceGetTargetThreadStart);
                    _thread.IsBackground = true;
                    _thread.Name = "Thread: Get device targets " + loopIndex + " " + item?.Name;
                    GetAllTargetsRendezvous.MarkStart();
                    _thread.Start(new InterfacePoolThreadStartParam(item, GetAllTargetsRendezvous, loopIndex));
                    loopIndex++;
                }

                GetAllTargetsRendezvous.Wait();
                var _results = System.Linq.Enumerable.ToList(GetAllTargetsResults);
                GetAllTargetsResults = null;
                List<CommTarget> _ret = new List<CommTarget>();
                foreach (ErrorTargetsResult results in _results)
                    _ret.AddRange(results.targets);
                return _ret;
            }
        }

        /// <summary>
        /// The same per-call pattern as the GetTargets(List) fields, used only by GetTargets().
        /// </summary>
        ErrorTargetsResult[] GetAllTargetsResults = null;
        object GetAllTargetsResultsLock = new object();
        Rendezvous GetAllTargetsRendezvous = null;
        object GetAllTargetsCallLock = new object();

        /// <summary>
        /// Worker for GetTargets(). It works like the GetTargets(List) worker but writes into
        /// GetAllTargetsResults.
        /// </summary>
        private void DeviceGetTargetThreadStart(object param)
        {
            InterfacePoolThreadStartParam sp_param = param as InterfacePoolThreadStartParam;
            ErrorCode _result = ErrorCode.ErrInternalFailed;
            var _targets = new List<CommTarget>();
            if (sp_param.device != null)
            {
                _targets = this.GetTargets(sp_param.device);
            }

            _result = ErrorCode.ERR_OK;
            ErrorTargetsResult res = new ErrorTargetsResult(_targets, _result);

            lock (GetAllTargetsResultsLock)
            {
                this.GetAllTargetsResults[sp_param.OpeningResultIndex] = res;
            }

            sp_param.randezvous.MarkFinish();
        }

        /// <summary>
        /// True when any pooled interface, the base included, is open and connected to this device.
        /// A null device gives false.
        /// </summary>
        public bool IsOpen(DeviceBase device)
        {
            if (device == null)
                return false;

            lock(InterfaceListLock)
            {
                foreach (var iface in InterfaceList)
                {
                    if (device.Equals(iface.GetConnectedDevice()) && iface.IsOpen())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null target gives false; otherwise the target's device decides.
        /// </summary>
        public bool IsOpen(CommTarget target)
        {
            if (target == null)
                return false;

            return IsOpen(target?.Device);
        }
    }
}
