using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.MultiDeviceControl
{
    /// <summary>
    /// Only this base type is marked Serializable. The derived classes carry runtime objects such
    /// as device instances and comm targets.
    /// </summary>
    [Serializable()]
    public class MControlDeviceBase //Basic device class without services and states
    {
        public String Name = "";
        public String Identificator = "";
    }

    public class MControlDeviceState : MControlDeviceBase
    {
        public MControlDeviceState_t state;
    }

    public class MControlDevice : MControlDeviceBase
    {
        MControlDeviceState_t _State;
        public DeviceBase _device;    //an instance of device               //intance zarizeni
        public CommTarget _ControlUnitTarget = null;  //instance target      //target jednotky ovládající device, doporučil bych abys to nastavil v hlavním programu, protože subordnate to nikdy nedostane, aby ho to nemuselo foreszernout, s logikou, která bude vědět jak zķontovat 
        public Object Tag;
        public List<CommTarget> _OtherTargets = new List<CommTarget>(); //list of supervised targets - the subordanted are storred here //ostatní cíle a podřízené cíle





        /// <summary>
        /// Each accessor locks on the instance. External code that locks the same MControlDevice
        /// object therefore blocks these properties.
        /// </summary>
        public MControlDeviceState_t State
        {
            get
            {
                lock (this)
                {
                    return _State;
                }
            }

            set

            {
                lock (this)
                {
                    _State = value;
                }
            }
        }

        public DeviceBase device
        {
            get
            {
                lock (this)
                {
                    return _device;
                }
            }

            set

            {
                lock (this)
                {
                    _device = value;
                }
            }
        }


        public CommTarget ControlUnitTarget

            {
            get
            {
                lock (this)
                {
                    return _ControlUnitTarget;
                }
            }
            set

            {
                lock (this)
                {
                    _ControlUnitTarget = value;
                }
            }
        }



        /// <summary>
        /// The lock covers only swapping the reference. The returned list is shared, and adding to
        /// or removing from it is not synchronised.
        /// </summary>
        public List<CommTarget> OtherTargets
        {
            get
            {
                lock (this)
                {
                    return _OtherTargets;
                }
            }

            set
            {
                lock (this)
                {
                    _OtherTargets = value;
                }
            }
        }

    }

    /// <summary>
    /// Plain field version of MControlDevice, holding the device and targets without locking and
    /// without a state.
    /// </summary>
    public class MControlDeviceTargets : MControlDeviceBase
    {
        public DeviceBase device; //pokud mnou devicecontrol commucuje na masiunie s strany MachineManagera, pak ukládam instanci zarízení. protože ta je na rozdíl od pasivního modulu vyžadována k tomu aby jsem mohl přistoupit na zpracování dat která přijdou např. ze senzoru, tato není zapotřebí u UnitControlleru
        public CommTarget ControlUnitTarget = null;
        public List<CommTarget> OtherTargets = new List<CommTarget>();

    }
}
