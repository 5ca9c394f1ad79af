/*
 * Gathers the command sets a spectrometer client drives: five Generic_CMDcontainer fields, a
 * SystemInfoAndEvents_Events object and a CMDlock. The containers are created first and the
 * CMDlock last, because it is handed SysIndependent.Sync and so acts on the same Sync instance
 * that callers reach through SysIndependent.
 */
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.API.Spectrometer
{
    public class SpectrometerAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<FSIO_Async, FSIO_Sync> FSIO;

        public Generic_CMDcontainer<Spectrometer_Async, Spectrometer_Sync> Spectrometer;
        
        public Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync> OtherHW;

        public Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync> SysInfoAndEvents;

        /// <summary>
        /// Separate from the SysInfoAndEvents container, because the constructor passes neither one
        /// to the other.
        /// </summary>
        public SystemInfoAndEvents_Events systemInfoAndEvents_Events;

        public CMDlock CMDLock;

        public SpectrometerAPI()
        {
            SysIndependent = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            FSIO = new Generic_CMDcontainer<FSIO_Async, FSIO_Sync>();
            Spectrometer = new Generic_CMDcontainer<Spectrometer_Async, Spectrometer_Sync>();
            OtherHW = new Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync>();
            SysInfoAndEvents = new Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync>();
            systemInfoAndEvents_Events = new SystemInfoAndEvents_Events();
            // Must follow the SysIndependent assignment, because if it were moved above it,
            // SysIndependent would still be null and reading its Sync would throw a
            // NullReferenceException.
            CMDLock = new CMDlock(SysIndependent.Sync);
        }

    }
}
