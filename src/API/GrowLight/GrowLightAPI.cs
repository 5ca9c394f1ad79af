/*
 * Collects the command sets a grow light client drives: five Generic_CMDcontainer fields, a
 * SystemInfoAndEvents_Events object, a CMDlock and a RawMemoryAPIextension. The constructor
 * creates every container before the helpers, because CMDlock receives SysIndependent.Sync and
 * would read a null field if it were built first. All members are public fields, so a caller can
 * reach each command set directly or go through the helpers.
 */
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;
using CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.API.GrowLight
{
    public class GrowLightAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<LightSource_Async, LightSource_Sync> LightSource;

        public Generic_CMDcontainer<FSIO_Async, FSIO_Sync> FSIO;

        public Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync> SysInfoAndEvents;

        public Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync> OtherHW;

        public SystemInfoAndEvents_Events systemInfoAndEvents_Events;

        public CMDlock CMDLock;

        /// <summary>
        /// Uses RawMemoryAPIextension rather than the RawMemoryBootloaderAPIextension in
        /// BootloaderAPI, and this class holds no raw memory container of its own.
        /// </summary>
        public RawMemoryAPIextension RawMemory;

        public GrowLightAPI()
        {
            SysIndependent  = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            LightSource     = new Generic_CMDcontainer<LightSource_Async, LightSource_Sync>();
            FSIO            = new Generic_CMDcontainer<FSIO_Async, FSIO_Sync>();
            SysInfoAndEvents= new Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync>();
            OtherHW         = new Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync>();
            systemInfoAndEvents_Events = new SystemInfoAndEvents_Events();
            CMDLock         = new CMDlock(SysIndependent.Sync);
            // Built with no argument, so unlike CMDLock it is not tied to any container created
            // above.
            RawMemory       = new RawMemoryAPIextension();
        }

    }
}
