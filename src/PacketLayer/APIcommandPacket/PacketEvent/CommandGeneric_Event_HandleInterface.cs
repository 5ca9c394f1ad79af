using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.PacketEvent
{
    // must be here because there is an exception in C# - 
    // Cannot declare event in struct that implements interface
    public interface CommandGeneric_Event_HandleInterface
    {
        /// <summary>
        /// Target the command was registered on.
        /// </summary>
        CommTarget GetCommTarget();

        // register a new command
        ErrorCode RegisterCommand(CommTarget CommTarget);

        // unregister a command
        void UnregisterCommand();

        System.Delegate[] GetEventInvocationList();

    }
}
