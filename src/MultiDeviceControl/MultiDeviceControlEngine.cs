/*
 * Keeps a control group of remote units, each keyed by Identificator, and drives each one from not
 * connected to initializing through a pool of packet interfaces built on one communication
 * interface. StartControlEngine starts a background loop that repeatedly binds not-connected pool
 * devices to group units, opens them, collects their targets and sends an asynchronous app-connect
 * request to each main target numbered 0. Replies, notifications and pool close events come back
 * through callbacks that change unit state, and every path that reads or changes Devices takes
 * DeviceListLocker. Disconnecting sends app-disconnect requests, waits on a Rendezvous for the
 * replies up to a timeout, then closes the pool. StopControlEngine clears the loop flag and waits
 * until the loop has run DisconnectAll and signalled its exit.
 */
using CommunicationLibrary.Communication.API.DeviceManager;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.Interface;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.PacketEvent;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.Utils.ThreadSynchronization;
using System;
using System.Collections.Generic;
using System.Threading;

namespace CommunicationLibrary.Communication.MultiDeviceControl
{

    /// <summary>
    /// Callers add units by template, start the engine, read states and targets, and stop or
    /// disconnect; derived classes can hook into start and stop through the two virtual methods
    /// near the end.
    /// </summary>
    public class MultiDeviceControlEngine
    {
        /// <summary>
        /// Holds the opened devices; both constructors subscribe to its OnClose and
        /// OnOpeningAccessDeniedEvent, so device closes and refused opens in the pool feed back
        /// into this engine.
        /// </summary>
        protected APIpacketInterface_pool aPIpacketInterface_Pool;

        
        /// <summary>
        /// Read from the pool's access-denied callback, which may run on a different thread than
        /// the setter, so both accessors lock. When true, a device whose open is refused is taken
        /// over by destroying the existing app connection on it.
        /// </summary>
        private bool _BruteForceDeviceConnecting;
        private object _BruteForceDeviceConnecting_Locker = new object();
        public bool BruteForceDeviceConnecting
        {
            get
            {
                lock (_BruteForceDeviceConnecting_Locker)
                {
                    return _BruteForceDeviceConnecting;
                }
            }
            set
            {
                lock (_BruteForceDeviceConnecting_Locker)
                {
                    _BruteForceDeviceConnecting = value;
                }
            }
        }
        /// <summary>
        /// Sends the system-info commands used here (app connect, app disconnect, destroy
        /// connection) and registers notification handlers per target.
        /// </summary>
        protected DeviceManagerAPI DeviceManagerApi = new DeviceManagerAPI();
        /// <summary>
        /// Guards Devices and each unit's State, device and targets; the connecting loop, the reply
        /// callbacks, the pool close handler and the public methods all take it.
        /// </summary>
        protected object DeviceListLocker = new object();
        /// <summary>
        /// One entry per added template; device stays null until the connecting loop finds a pool
        /// device with the same Identificator.
        /// </summary>
        protected List<MControlDevice> Devices = new List<MControlDevice>();

        /// <summary>
        /// Timeout passed to every AppConnect and DestroyAppConnection request sent from this
        /// class.
        /// </summary>
        public int CommunicationTimeout = 500;

        /// <summary>
        /// Replaced on each RemoveAllDevicesFromControlGroup call; appDisconnectEvent finishes
        /// whichever instance is in the field when a reply arrives.
        /// </summary>
        private Rendezvous RemoveAllDevicesFromControlGroupRendezvous_sync;

        /// <summary>
        /// Limit on the wait for disconnect replies in RemoveAllDevicesFromControlGroup and
        /// DisconnectAll, after which the pool is closed whether or not the replies came.
        /// </summary>
        public int TimeoutToAppDisconnectResponseWhenClosing = 500;

        /// <summary>
        /// Serialises StartControlEngine and StopControlEngine so that at most one connecting
        /// thread exists at a time.
        /// </summary>
        private object threadStartStopLocker = new object();
        /// <summary>
        /// StopControlEngine replaces and marks this before clearing ConnectingThreadRun; the loop
        /// thread finishes it as its last step, after DisconnectAll.
        /// </summary>
        private Rendezvous ConnectingThreadStopRendezvous = new Rendezvous();
        /// <summary>
        /// The loop's only exit condition; set true just before the thread starts and cleared by
        /// StopControlEngine or the finalizer.
        /// </summary>
        private bool ConnectingThreadRun = false;
        private Thread ConnectingThread = null;




        /// <summary>
        /// DisconnectAll creates a new instance per call and hands that instance to its own
        /// callbacks, so a reply from an earlier call does not finish a later call's wait.
        /// </summary>
        private Rendezvous DisconnectAllRendezvous = new Rendezvous();
        /// <summary>
        /// Reset to zero at the start of each DisconnectAll and raised once per disconnect reply.
        /// </summary>
        private int OnAppDisconnectReceived_ResponceCounter = 0;

        /// <summary>
        /// Creates an empty group; units are added later through the FilterAndAdd methods.
        /// </summary>
        public MultiDeviceControlEngine(ICommInterface commInterface)
        {
            aPIpacketInterface_Pool = new APIpacketInterface_pool(commInterface);
            aPIpacketInterface_Pool.OnClose += APIpacketInterface_Pool_OnClose;
            aPIpacketInterface_Pool.OnOpeningAccessDeniedEvent += APIpacketInterface_Pool_OnOpeningAccessDeniedEvent;
        }

        /// <summary>
        /// Same setup as the one-argument constructor, then adds the templates, keeping only the
        /// first one for each Identificator.
        /// </summary>
        public MultiDeviceControlEngine(ICommInterface commInterface, List<MControlDeviceBase> MDevicesTemplate)
        {
            aPIpacketInterface_Pool = new APIpacketInterface_pool(commInterface);
            aPIpacketInterface_Pool.OnClose += APIpacketInterface_Pool_OnClose;
            aPIpacketInterface_Pool.OnOpeningAccessDeniedEvent += APIpacketInterface_Pool_OnOpeningAccessDeniedEvent;

            FilterAndAddRemoteDevicesToControlGroup(MDevicesTemplate);
        }



        /// <summary>
        /// Keeps the first entry for each Identificator in input order and drops the later ones,
        /// comparing each item with every entry kept so far, so the cost grows with the square of
        /// the count. For identifiers A, B, A it returns the first A and then B. Only duplicates
        /// inside the given list are removed.
        /// </summary>
        private List<MControlDeviceBase> FilterSameDevices(List<MControlDeviceBase> LightDevicesTemplate)
        {
            List<MControlDeviceBase> RetDevicesTemplate = new List<MControlDeviceBase>();

            //filters
            foreach (MControlDeviceBase device in LightDevicesTemplate)
            {
                bool same = false;
                foreach (MControlDeviceBase retLightDevice in RetDevicesTemplate)
                {
                    if (retLightDevice.Identificator == device.Identificator)
                    {
                        same = true;
                    }
                }
                if (same == false)
                {
                    RetDevicesTemplate.Add(device);
                }
            }
            return RetDevicesTemplate;
        }

        /// <summary>
        /// Same first-one-wins filtering for pool devices; the connecting loop uses it so that when
        /// two pool devices share an Identificator, only the first is bound to the unit.
        /// </summary>
        private List<DeviceBase> FilterSameDevices(List<DeviceBase> LightDevicesTemplate)
        {
            List<DeviceBase> RetDevicesTemplate = new List<DeviceBase>();

            //filters
            foreach (DeviceBase device in LightDevicesTemplate)
            {
                bool same = false;
                foreach (DeviceBase retDevice in RetDevicesTemplate)
                {
                    if (retDevice.Identificator == device.Identificator)
                    {
                        same = true;
                    }
                }
                if (same == false)
                {
                    RetDevicesTemplate.Add(device);
                }
            }

            return RetDevicesTemplate;
        }

        

        /// <summary>
        /// Wraps the single template in a list so it goes through the same filter and unit creation
        /// as the list overload; with one item the filter drops nothing. A template whose
        /// Identificator is already in Devices is added as another unit.
        /// </summary>
        public void FilterAndAddRemoteDeviceToControlGroup(MControlDeviceBase LightDeviceTemplate)
        {
            List<MControlDeviceBase> devicesToAdd = new List<MControlDeviceBase>();
            devicesToAdd.Add(LightDeviceTemplate);
            //фільтр на однакові пристрої
            List<MControlDeviceBase> FilterResult = FilterSameDevices(devicesToAdd);

            lock (DeviceListLocker)
            {
                //Проходимо по кожному пристрою, якого ми маємо додати
                foreach (MControlDeviceBase devToAdd in FilterResult)
                {
                    // Each new unit starts NotConnected with no device and no control unit target;
                    // the connecting loop fills these in once the pool lists a not-connected
                    // device with this Identificator.
                    MControlDevice newMControlDevice = new MControlDevice();
                    newMControlDevice.Identificator = devToAdd.Identificator;
                    newMControlDevice.Name = devToAdd.Name;
                    newMControlDevice.ControlUnitTarget = null;
                    newMControlDevice.device = null;
                    newMControlDevice.State = MControlDeviceState_t.NotConnected;
                    newMControlDevice.OtherTargets = new List<CommunicationLibrary.Communication.General.Target.CommTarget>();

                    //добавляєм пристрій
                    Devices.Add(newMControlDevice);
                }
            }
        }
        /// <summary>
        /// Deduplicates the templates by Identificator, then appends one NotConnected unit for each
        /// under DeviceListLocker; units already in Devices are not compared, so adding the same
        /// Identificator again creates a second unit.
        /// </summary>
        public void FilterAndAddRemoteDevicesToControlGroup(List<MControlDeviceBase> DevicesTemplate)
        {
            //фільтр на однакові пристрої
            List<MControlDeviceBase> FilterResult = FilterSameDevices(DevicesTemplate);

            lock (DeviceListLocker)
            {
                //Проходимо по кожному пристрою, якого ми маємо додати
                foreach (MControlDeviceBase device in FilterResult)
                {
                    MControlDevice newMControlDevice = new MControlDevice();
                    newMControlDevice.Identificator = device.Identificator;
                    newMControlDevice.Name = device.Name;
                    newMControlDevice.ControlUnitTarget = null;
                    newMControlDevice.device = null;
                    newMControlDevice.State = MControlDeviceState_t.NotConnected;
                    newMControlDevice.OtherTargets = new List<CommunicationLibrary.Communication.General.Target.CommTarget>();

                    //добавляєм пристрій
                    Devices.Add(newMControlDevice);
                }
            }
        }



        /// <summary>
        /// Removes the first unit whose Identificator matches, sends it a synchronous
        /// app-disconnect if it has a control unit target, then closes its device in the pool, all
        /// while holding DeviceListLocker. When no unit matches, nothing is sent or closed.
        /// </summary>
        public void RemoveDeviceFromControlGroup(MControlDeviceBase DeviceTemplate)
        {
            bool deviceFound = false;
            DeviceBase deviceToClose = null;
            lock (DeviceListLocker)
            {
                int i = 0;
                for (; i < Devices.Count; i++)
                {
                    if (DeviceTemplate.Identificator == Devices[i].Identificator)
                    {
                        deviceToClose = Devices[i].device;
                        deviceFound = true;
                        break;
                    }
                }
                if (deviceFound)
                {
                    MControlDevice removedDevice = Devices[i];
                    //видаляємо
                    Devices.RemoveAt(i);
                    // A disconnect that throws is ignored so the device is still closed. The
                    // synchronous request runs while DeviceListLocker is held, so every other user
                    // of Devices waits for it to return.
                    try
                    {
                        if (removedDevice.ControlUnitTarget != null)
                        {
                            DeviceManagerApi.SysInfoAndEvents.Sync.AppConnect(removedDevice.ControlUnitTarget,
                                new AppConnect_Send()
                                {
                                    state = AppConnectState.Disconnect
                                }, this.CommunicationTimeout);
                        }
                    }
                    catch { }

                    // deviceToClose is null for a unit the loop never bound; it is passed to the
                    // pool as it is.
                    aPIpacketInterface_Pool.Close(deviceToClose);
                }
            }

        }

        /// <summary>
        /// Sends asynchronous disconnects to every unit whose state is not NotConnected, waits for
        /// the replies, closes every pool device and empties the group. Each request marks the
        /// rendezvous started once, and either its reply or a throw from the send marks it
        /// finished, so starts and finishes stay paired.
        /// </summary>
        public void RemoveAllDevicesFromControlGroup()
        {

            lock (DeviceListLocker)
            {
                // A fresh rendezvous for each call; because appDisconnectEvent reads the field
                // rather than a captured value, a late reply finishes whichever call is current.
                RemoveAllDevicesFromControlGroupRendezvous_sync = new Rendezvous();
                for (int i = 0; i < Devices.Count; i++)
                {
                    if (Devices[i].State != MControlDeviceState_t.NotConnected)
                    {
                        RemoveAllDevicesFromControlGroupRendezvous_sync.MarkStart();
                        try
                        {
                            DeviceManagerApi.SysInfoAndEvents.Async.AppConnect(Devices[i].ControlUnitTarget,
                               new AppConnect_Send()
                               {
                                   state = AppConnectState.Disconnect
                               }, this.CommunicationTimeout,
                               appDisconnectEvent);
                        }
                        catch
                        {
                            // Balances the MarkStart above when the request could not be sent, so
                            // the wait does not count on a reply that will never come.
                            RemoveAllDevicesFromControlGroupRendezvous_sync.MarkFinish();
                        }
                    }
                }
            }
            //чекаємо 500мс на отримання відповіді для усіх з'єднаних пристроїв
            RemoveAllDevicesFromControlGroupRendezvous_sync.Wait(TimeoutToAppDisconnectResponseWhenClosing);

            //закриваємо пристрої
            try
            {
                // Runs outside DeviceListLocker; APIpacketInterface_Pool_OnClose takes that lock
                // when the pool reports a close.
                aPIpacketInterface_Pool.Close();
            }
            catch { }

            lock (DeviceListLocker)
            {
                //Очищаємо список пристроїв
                Devices.Clear();
            }
        }

        /// <summary>
        /// Reply callback for RemoveAllDevicesFromControlGroup; it finishes the rendezvous once per
        /// reply whatever the reply contains.
        /// </summary>
        private void appDisconnectEvent(CommunicationLibrary.Communication.General.Target.CommTarget target, AppConnect_Receive receivedData)
        {
            this.RemoveAllDevicesFromControlGroupRendezvous_sync.MarkFinish();
        }

        











        /// <summary>
        /// Returns pool devices whose Identificator matches none of the pool's connected devices,
        /// by a nested scan. For available A, B, C with A connected, it returns B and C. Duplicates
        /// in the available list are kept here and removed by the callers.
        /// </summary>
        public List<DeviceBase> GetNotConnectedDevices()
        {
            List<DeviceBase> retDevices = new List<DeviceBase>();
            List<DeviceBase> AvailableDevices = aPIpacketInterface_Pool.GetDevices();
            List<DeviceBase> ConnectedDevices = aPIpacketInterface_Pool.GetConnectedDevices();

            for (int i = 0; i < AvailableDevices.Count; i++)
            {
                bool already_connected = false;
                for (int j = 0; j < ConnectedDevices.Count; j++)
                {
                    if (AvailableDevices[i].Identificator == ConnectedDevices[j].Identificator)
                    {
                        already_connected = true;
                        break;
                    }
                }
                if (already_connected == false)
                {
                    retDevices.Add(AvailableDevices[i]);
                }
            }

            
            return retDevices;
        }

        /// <summary>
        /// Passes the pool's list straight through; devices outside the group are included too.
        /// </summary>
        public List<DeviceBase> GetConnectedDevices()
        {
            return aPIpacketInterface_Pool.GetConnectedDevices();
        }

        /// <summary>
        /// Every device the pool knows, connected or not, with no group or duplicate filtering.
        /// </summary>
        public List<DeviceBase> GetAllDevices()
        {
            return aPIpacketInterface_Pool.GetDevices();
        }

        //2.3 Надсилає запит на ініціалізацію пристрою
        protected List<ErrorDeviceResult> Open(List<DeviceBase> devices)
        {
            
            // Gives derived classes access to the pool's Open; the connecting loop calls the pool
            // directly instead.
            return aPIpacketInterface_Pool.Open(devices);
        }


        /// <summary>
        /// Builds name-and-identifier templates for every device the pool knows, connected or not,
        /// with one template per Identificator, in the form FilterAndAddRemoteDevicesToControlGroup
        /// accepts.
        /// </summary>
        public List<MControlDeviceBase> GetAllAvailableDeviceControlUnits()
        {
            List<MControlDeviceBase> AvailableLightDevicesTemplate = new List<MControlDeviceBase>();
            //Непідключені
            List<DeviceBase> AvailableDevices = GetAllDevices();

            foreach (DeviceBase device in AvailableDevices)
            {
                MControlDeviceBase lightDeviceTemplate = new MControlDeviceBase();

                lightDeviceTemplate.Name = device.Name;
                lightDeviceTemplate.Identificator = device.Identificator;

                AvailableLightDevicesTemplate.Add(lightDeviceTemplate);
            }

            return FilterSameDevices(AvailableLightDevicesTemplate);
        }

        /// <summary>
        /// Same as GetAllAvailableDeviceControlUnits but starting from GetNotConnectedDevices, so
        /// devices the pool already holds open are left out.
        /// </summary>
        public List<MControlDeviceBase> GetAllNotConnectedDeviceControlUnits()
        {
            List<MControlDeviceBase> AvailableLightDevicesTemplate = new List<MControlDeviceBase>();
            //Непідключені
            List<DeviceBase> AvailableDevices = GetNotConnectedDevices();

            foreach (DeviceBase device in AvailableDevices)
            {
                MControlDeviceBase lightDeviceTemplate = new MControlDeviceBase();

                lightDeviceTemplate.Name = device.Name;
                lightDeviceTemplate.Identificator = device.Identificator;

                AvailableLightDevicesTemplate.Add(lightDeviceTemplate);
            }

            return FilterSameDevices(AvailableLightDevicesTemplate);
        }

        /// <summary>
        /// Returns entries only for units in Connected state, with ControlUnitTarget and each other
        /// target passed through Clone. A unit whose entry throws while it is built, as a null
        /// ControlUnitTarget would, is skipped; a failure while copying the other targets leaves
        /// that entry with an empty other-target list instead of dropping it.
        /// </summary>
        public List<MControlDeviceTargets> GetConnectedTargets()
        {
            List<MControlDeviceTargets> RetList = new List<MControlDeviceTargets>();

            lock (DeviceListLocker)
            {
                
                foreach(MControlDevice mControlDevice in Devices)
                {
                    MControlDeviceTargets addMControlDevice = new MControlDeviceTargets();
                    try
                    {
                        if (mControlDevice.State == MControlDeviceState_t.Connected)
                        {
                            addMControlDevice.Identificator = mControlDevice.Identificator;
                            addMControlDevice.Name = mControlDevice.Name;
                            addMControlDevice.device = mControlDevice.device;
                            addMControlDevice.ControlUnitTarget = mControlDevice.ControlUnitTarget.Clone();
                            try
                            {
                                foreach (Communication.General.Target.CommTarget commTarget in mControlDevice.OtherTargets)
                                {
                                    addMControlDevice.OtherTargets.Add(commTarget.Clone());
                                }
                            }
                            catch
                            {
                                addMControlDevice.OtherTargets = new List<Communication.General.Target.CommTarget>();
                            }
                            RetList.Add(addMControlDevice);
                        }
                    }
                    catch (Exception)
                    {}

                }

            }
            return RetList;
        }

        /// <summary>
        /// Every unit's name, identifier and state, read under one lock hold so the states all
        /// belong to the same moment.
        /// </summary>
        public List<MControlDeviceState> GetStatesOfDevices()
        {
            List<MControlDeviceState> RetList = new List<MControlDeviceState>();

            lock (DeviceListLocker)
            {

                foreach (MControlDevice mControlDevice in Devices)
                {
                    MControlDeviceState mControlDeviceState = new MControlDeviceState();

                    mControlDeviceState.Name = mControlDevice.Name;
                    mControlDeviceState.Identificator = mControlDevice.Identificator;
                    mControlDeviceState.state = mControlDevice.State;

                    RetList.Add(mControlDeviceState);
                }

            }
            return RetList;
        }

        /// <summary>
        /// Called by the pool when opening a device is refused. With BruteForceDeviceConnecting
        /// set, it destroys the app connection on that target synchronously and returns that
        /// command's error code; otherwise it returns ERR_CMD_ACCESS_DENIED.
        /// </summary>
        private ErrorCode APIpacketInterface_Pool_OnOpeningAccessDeniedEvent(Communication.General.Target.CommTarget target)
        {
            if (BruteForceDeviceConnecting)
            {
                return DeviceManagerApi.SysInfoAndEvents.Sync.DestroyAppConnection(target, CommunicationTimeout).Error;
            }
            return ErrorCode.ERR_CMD_ACCESS_DENIED;
        }


        /// <summary>
        /// A null sender means the whole pool was closed: every unit whose device is not among the
        /// pool's connected devices becomes NotConnected. A non-null sender is the device that
        /// closed, and only the first unit bound to it is reset.
        /// </summary>
        private void APIpacketInterface_Pool_OnClose(object sender)
        {
            //if everything closed, devices that are no longer connected are marked as not connected
            if (sender == null)
            {
                // Fetched before DeviceListLocker is taken, so the pool query does not run under
                // this engine's lock.
                List<DeviceBase> connected = GetConnectedDevices();
                lock (this.DeviceListLocker)
                {
                    for (int i = 0; i < this.Devices.Count; i++)
                    {
                        bool DeviceStillExists = false;
                        foreach (DeviceBase dev in connected)
                        {
                            if (dev.Equals(this.Devices[i].device))
                            {
                                DeviceStillExists = true;
                            }
                        }
                        if (DeviceStillExists == false)
                        {
                            this.Devices[i].State = MControlDeviceState_t.NotConnected;
                        }

                    }
                }
            }
            //Specific device was closed
            else
            {
                lock (this.DeviceListLocker)
                {
                    for (int i = 0; i < this.Devices.Count; i++)
                    {
                        if (sender.Equals(this.Devices[i].device))
                        {
                            this.Devices[i].State = MControlDeviceState_t.NotConnected;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the connecting thread only if none exists, so repeated calls do nothing. It is a
        /// background thread and does not keep the process alive; OnStartDeviceControlEngine runs
        /// after Start, still under threadStartStopLocker.
        /// </summary>
        public void StartControlEngine()
        {
            lock (threadStartStopLocker)
            {
                if (ConnectingThread == null)
                {
                    
                    ConnectingThread = new Thread(this.LightConnectingThreadStart);
                    ConnectingThread.IsBackground = true;
                    ConnectingThread.Name = "Device group control thread";
                    // Set before Start so the loop's first check already sees true.
                    this.ConnectingThreadRun = true;
                    ConnectingThread.Start();

                    this.OnStartDeviceControlEngine();
                }
            }
        }

        /// <summary>
        /// Clears the run flag and blocks until the thread has left its loop and finished
        /// DisconnectAll. Holding threadStartStopLocker during the wait stops StartControlEngine
        /// from starting a second thread before the first has finished.
        /// </summary>
        public void StopControlEngine()
        {
            lock (threadStartStopLocker)
            {
                if (ConnectingThread != null)
                {
                    // Created and marked before the flag is cleared, so the thread's final
                    // MarkFinish pairs with this MarkStart.
                    ConnectingThreadStopRendezvous = new Rendezvous();
                    ConnectingThreadStopRendezvous.MarkStart();
                    this.ConnectingThreadRun = false;

                    ConnectingThreadStopRendezvous.Wait();
                    
                    ConnectingThread = null;
                    
                    OnStopDeviceControlEngine();
                }
            }
        }


        /// <summary>
        /// Hooks for derived classes, called under threadStartStopLocker just after the thread
        /// starts and after it has fully stopped.
        /// </summary>
        protected virtual void OnStartDeviceControlEngine()
        {

        }
        protected virtual void OnStopDeviceControlEngine()
        {
            
        }



        /// <summary>
        /// Each pass binds not-connected pool devices to group units with the same Identificator
        /// and marks them Connecting, opens them, collects targets of those that opened, assigns
        /// the main target numbered 0 as ControlUnitTarget and the rest as OtherTargets, then
        /// registers a disconnect notification and sends an app-connect for each main target 0. An
        /// exception ends only the current pass; after each pass the thread sleeps 200 ms, and the
        /// loop runs until ConnectingThreadRun is cleared.
        /// </summary>
        private void LightConnectingThreadStart()
        {
            while (this.ConnectingThreadRun)
            {
                //Намагаємось відкрити пристрій
                try
                {
                    //Get all NOT INITED devices
                    List<DeviceBase> notInitedDevices = GetNotConnectedDevices();
                    //filter
                    List<DeviceBase> notInitedDevicesFiltered = FilterSameDevices(notInitedDevices);

                    //open them
                    List<DeviceBase> devicesToOpen = new List<DeviceBase>();
                    List<DeviceBase> devicesToUse;
                    List<Communication.General.Target.CommTarget> availableTargets;

                    // Binding is done under the lock because the reply callbacks and public
                    // methods read device and State of the same units.
                    lock (this.DeviceListLocker)
                    {
                        for (int i = 0; i < this.Devices.Count; i++)
                        {
                            bool addNew = false;
                            int j = 0;
                            for (; j < notInitedDevicesFiltered.Count; j++)
                            {
                                if (this.Devices[i].Identificator == notInitedDevicesFiltered[j].Identificator)
                                {
                                    addNew = true;
                                    break;
                                }
                            }
                            //Если нашли
                            if (addNew)
                            {
                                //добавляющм устройсмво для открытия
                                devicesToOpen.Add(notInitedDevicesFiltered[j]);
                                // A unit that was bound before is bound again whenever the pool
                                // lists a not-connected device with its Identificator.
                                this.Devices[i].device = notInitedDevicesFiltered[j];
                                this.Devices[i].State = MControlDeviceState_t.Connecting;
                            }
                        }
                    }
                    //Пробуем открыть их
                    List<ErrorDeviceResult> deviceOpenResult = aPIpacketInterface_Pool.Open(devicesToOpen);
                    //теперь те, которые получилось открыть
                    devicesToUse = new List<DeviceBase>();
                    // Only ERR_OK results go on to target discovery. An ErrOpened result is closed
                    // so a later pass can find the device as not connected and open it again;
                    // other errors change nothing here.
                    foreach (ErrorDeviceResult result in deviceOpenResult)
                    {
                        if (result.error == ErrorCode.ERR_OK)
                        {
                            devicesToUse.Add(result.device);
                        }
                        else if (result.error == ErrorCode.ErrOpened)
                        {
                            //закриваємо і пробуємо знов 
                            this.aPIpacketInterface_Pool.Close(result.device);
                        }
                    }
                    //получаем для них все таргеты
                    availableTargets = aPIpacketInterface_Pool.GetTargets(devicesToUse);

                    //Проставляем все найденные родные таргеты
                    lock (this.DeviceListLocker)
                    {
                        //проходим все пристрои
                        for (int i = 0; i < this.Devices.Count; i++)
                        {
                            // found and foundOther let a pass that sees no targets for a unit keep
                            // that unit's earlier targets instead of replacing them with null or
                            // an empty list.
                            bool found = false;
                            bool foundOther = false;
                            Communication.General.Target.CommTarget foundTarget = null;
                            List<Communication.General.Target.CommTarget> foundOtherTargets = new List<Communication.General.Target.CommTarget>();

                            foreach (Communication.General.Target.CommTarget target in availableTargets)
                            {
                                //если устройство нашлось, сохраняем все найденные таргеты, кроме системного, как "другие таргеты"
                                if (target.Device.Equals(Devices[i].device) == true)
                                {
                                    //основной таргет
                                    if (target.TargetType == Communication.General.Target.TargetType_t.main
                                        && target.TargetNumber == 0)
                                    {
                                        // If several matching targets are main and numbered 0, the
                                        // last one in availableTargets is kept.
                                        foundTarget = target;
                                        found = true;
                                    }
                                    //остальные найденные таргеты
                                    else
                                    {
                                        //Не используем основной таргет
                                        foundOtherTargets.Add(target);
                                        //Выставляем флаг о том, что нашли таргеты
                                        foundOther = true;
                                    }
                                }
                            }
                            //если нашли основной таргет, то добавляем его к пристрою
                            if (found)
                            {
                                Devices[i].ControlUnitTarget = foundTarget;
                            }
                            //если нашли другие таргеты, то добавляем их к пристрою
                            if (foundOther)
                            {
                                Devices[i].OtherTargets = foundOtherTargets;
                            }

                        }
                    }

                    // Each main target 0 from this pass gets a notification registration and a
                    // connect request, whose reply goes to OnDeviceAppConnect; the reply is
                    // handled there and does not hold up this loop.
                    foreach (Communication.General.Target.CommTarget target in availableTargets)
                    {
                        //Если мы нашли системный таргет
                        if ((target.TargetNumber == 0) && (target.TargetType == Communication.General.Target.TargetType_t.main))
                        {
                            //регистриуєм событие для него
                            DeviceManagerApi.systemInfoAndEvents_Events.RegisterNotificationEvent(target, OnAppDisconnectedEvent);
                            //отправляем запрос на открытие соединения
                            DeviceManagerApi.SysInfoAndEvents.Async.AppConnect(target,
                                new AppConnect_Send()
                                {
                                    state = AppConnectState.Connect
                                }, this.CommunicationTimeout, OnDeviceAppConnect);

                        }

                    }

                }
                catch (Exception)
                {
                    //Если что-то пошло не так, надо перезапустить
                }
                //sleep
                System.Threading.Thread.Sleep(200);

            }//end of while

            //выход из потока
            //Закрываем устройства
            try
            {
                // Disconnects and closes every device on the way out; any exception is swallowed
                // so the line after it still runs.
                this.DisconnectAll();
            }
            catch { }
            // StopControlEngine waits on the instance it created before clearing the flag; this
            // finish ends that wait.
            ConnectingThreadStopRendezvous?.MarkFinish();
        }

        /// <summary>
        /// Acts only on an AppConnectionDestroyed notification with ERR_OK for the first unit bound
        /// to the target's device: that unit moves to Disconnecting, and a background thread then
        /// closes the device and resets the unit to NotConnected with no targets. Other
        /// notifications for that unit change nothing.
        /// </summary>
        private void OnAppDisconnectedEvent(CommunicationLibrary.Communication.General.Target.CommTarget target, NotifyEvent_Receive receivedData)
        {
            lock (this.DeviceListLocker)
            {
                for (int i = 0; i < Devices.Count; i++)
                {
                    if (target.Device.Equals(this.Devices[i].device))
                    {
                        if ((receivedData.NotifyCode == NotifyCodeType.AppConnectionDestroyed) && (receivedData.Error == ErrorCode.ERR_OK))
                        {
                            // Interim state until the background thread below resets the unit to
                            // NotConnected.
                            this.Devices[i].State = MControlDeviceState_t.Disconnecting;

                            // Closing runs on a separate background thread, not inline, because
                            // this handler already holds DeviceListLocker and runs inside the
                            // notification delivery. The thread keeps the unit, not its index,
                            // which the group may have shifted by then.
                            MControlDevice unit = this.Devices[i];
                            new Thread(() => { 
                                lock (this.DeviceListLocker)
                                {
                                    aPIpacketInterface_Pool.Close(unit.device);
                                    unit.State = MControlDeviceState_t.NotConnected;
                                    unit.ControlUnitTarget = null;
                                    unit.OtherTargets = new List<Communication.General.Target.CommTarget>();
                                }
                            }){IsBackground = true }.Start();
                        }
                        // Stops at the first unit bound to this device, whether or not the
                        // notification matched.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reply to the connect request sent by the loop. ERR_OK moves the first unit bound to the
        /// target's device to Initializing; any other error closes and resets that unit as
        /// described below. Replies for devices no unit is bound to are ignored.
        /// </summary>
        private void OnDeviceAppConnect(CommunicationLibrary.Communication.General.Target.CommTarget target, AppConnect_Receive receivedData)
        {
            lock (this.DeviceListLocker)
            {
                for (int i = 0; i < this.Devices.Count; i++)
                {
                    if (target.Device.Equals(this.Devices[i].device))
                    {
                        if (receivedData.Error == ErrorCode.ERR_OK)
                        {
                            this.Devices[i].State = MControlDeviceState_t.Initializing;
                        }
                        else
                        {
                            // A refused connect request closes the device and clears its targets
                            // so the next loop pass can find it as not connected and try again.
                            // This handler may run on the transport's read thread, which Close
                            // joins, so closing runs on a separate background thread, which keeps
                            // the unit, not its index.
                            MControlDevice unit = this.Devices[i];
                            new Thread(() => {
                                lock (this.DeviceListLocker)
                                {
                                    aPIpacketInterface_Pool.Close(unit.device);
                                    unit.State = MControlDeviceState_t.NotConnected;
                                    unit.ControlUnitTarget = null;
                                    unit.OtherTargets = new List<Communication.General.Target.CommTarget>();
                                }
                            }){IsBackground = true }.Start();
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Sends asynchronous disconnects to every unit not in NotConnected, waits for the replies
        /// up to TimeoutToAppDisconnectResponseWhenClosing, closes every pool device, sets each
        /// unit to NotConnected and returns the pool's close result. Unlike
        /// RemoveAllDevicesFromControlGroup, units stay in the group.
        /// </summary>
        public ErrorCode DisconnectAll()
        {
            Rendezvous rendezvous;
            lock (DeviceListLocker)
            {
                //Создаём рандеву
                DisconnectAllRendezvous = new Rendezvous();
                // Kept in a local so that the wait and each reply callback use this call's
                // instance even if a later call replaces the field.
                rendezvous = DisconnectAllRendezvous;
                this.OnAppDisconnectReceived_ResponceCounter = 0;

                // Counts requests actually sent: raised for each request and lowered when sending
                // throws.
                int len = 0;

                //Для каждого найденного приемопередающего устройства
                for (int i = 0; i < this.Devices.Count; i++)
                {
                    if (Devices[i].State != MControlDeviceState_t.NotConnected)
                    {
                        rendezvous.MarkStart();
                        len++;
                        //Высылаем запрос на закрытие соединения
                        try
                        {
                            DeviceManagerApi.SysInfoAndEvents.Async.AppConnect(Devices[i].ControlUnitTarget,
                                new AppConnect_Send() { state = AppConnectState.Disconnect }, this.CommunicationTimeout,
                                (target, receivedData) => OnAppDisconnectReceived(rendezvous, target, receivedData));
                        }
                        catch
                        {
                            // Pairs with the MarkStart above when sending throws, so the wait does
                            // not hold out for that unit.
                            rendezvous.MarkFinish();
                            len--;
                        }
                    }
                }
            }

            //Ждём 500мс  на приход ответа
            rendezvous.Wait(TimeoutToAppDisconnectResponseWhenClosing);

            //закриваємо всі пристрої
            var retCode = aPIpacketInterface_Pool.Close();

            // Each unit is reset regardless of which replies arrived or what Close returned.
            lock (DeviceListLocker)
            {
                for (int i = 0; i < Devices.Count; i++)
                {
                    Devices[i].State = MControlDeviceState_t.NotConnected;
                }
            }
            return retCode;
        }

        /// <summary>
        /// Finishes the rendezvous of the DisconnectAll call that sent the request, so a late reply
        /// cannot end a later call's wait.
        /// </summary>
        private void OnAppDisconnectReceived(Rendezvous rendezvous, CommunicationLibrary.Communication.General.Target.CommTarget target, AppConnect_Receive receivedData)
        {
            rendezvous.MarkFinish();
            // Counts replies; DisconnectAll sets this back to zero before it sends its requests.
            OnAppDisconnectReceived_ResponceCounter++;
        }

        /// <summary>
        /// Runs the same stop sequence as StopControlEngine but without its lock or the stop hook,
        /// then empties the group and closes the pool. Each step sits in its own try block, so a
        /// failure in one does not skip the others.
        /// </summary>
        ~MultiDeviceControlEngine()
        {
            //on destructor close all
            try
            {
                if (ConnectingThread != null)
                {
                    ConnectingThreadStopRendezvous = new Rendezvous();
                    ConnectingThreadStopRendezvous.MarkStart();
                    this.ConnectingThreadRun = false;

                    ConnectingThreadStopRendezvous.Wait();

                    ConnectingThread = null;
                }
            }
            catch { }
            try
            {
                Devices.Clear();
            }
            catch { }

            try
            {
                this.aPIpacketInterface_Pool.Close();
            }
            catch { }

        }
    }


}
