/*
 * Bundles the command sets a bootloader-side client uses into one object: three
 * Generic_CMDcontainer fields plus three helpers that wrap their Sync members. The constructor
 * builds the containers first and then hands each helper the Sync object of a container it has
 * already built, so a helper and the matching public field drive the same Sync instance.
 */
using CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.UID;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;

namespace CommunicationLibrary.Communication.API.Bootloader
{
    public class BootloaderAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<RawMemory_Async, RawMemory_Sync> RawMemory;

        public Generic_CMDcontainer<UID_Async, UID_Sync> UID;

        public RawMemoryBootloaderAPIextension Bootloader;

        public CMDlock CMDLock;

        public FWlicense FWlicense;

        public BootloaderAPI()
        {
            SysIndependent  = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            RawMemory       = new Generic_CMDcontainer<RawMemory_Async, RawMemory_Sync>();
            UID             = new Generic_CMDcontainer<UID_Async, UID_Sync>();
            // Must stay after the RawMemory assignment, because reading RawMemory.Sync while
            // RawMemory is still null would throw a NullReferenceException.
            Bootloader      = new RawMemoryBootloaderAPIextension(RawMemory.Sync);
            CMDLock         = new CMDlock(SysIndependent.Sync);
            FWlicense       = new FWlicense(UID.Sync);
        }

    }
}
