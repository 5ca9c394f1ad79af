/*
 * Groups the command sets for a device manager client: a system-independent container, a system
 * info and events container, and a SystemInfoAndEvents_Events object. It builds no helper on top
 * of a container's Sync member, so each field stands alone and callers use the containers
 * directly.
 */
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;
using CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID;

namespace CommunicationLibrary.Communication.API.DeviceManager
{
    public class DeviceManagerAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync> SysInfoAndEvents;

        public SystemInfoAndEvents_Events systemInfoAndEvents_Events;

        public DeviceManagerAPI()
        {
            SysIndependent = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            SysInfoAndEvents = new Generic_CMDcontainer<SystemInfoAndEvents_Async, SystemInfoAndEvents_Sync>();
            // Created on its own, because the constructor passes it no reference to
            // SysInfoAndEvents, so any link between the two is not made here.
            systemInfoAndEvents_Events = new SystemInfoAndEvents_Events();
        }
    }
}
