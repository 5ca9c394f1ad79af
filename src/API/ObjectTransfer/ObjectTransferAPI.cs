/*
 * Exposes the two command sets an object transfer client needs: a system-independent container and
 * an object transfer container, both created in the constructor. No helper wraps them, so callers
 * send every command through the containers' own members, and the constructor sets up no state
 * that the two fields share.
 */
using CommunicationLibrary.Communication.APIextensions.CMD_Lock;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.Interface;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.API.ObjectTransfer
{
    public class ObjectTransferAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<ObjectTransfer_Async, ObjectTransfer_Sync> ObjectTransfer;

        public ObjectTransferAPI()
        {
            SysIndependent = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            ObjectTransfer = new Generic_CMDcontainer<ObjectTransfer_Async, ObjectTransfer_Sync>();
        }
    }
}
