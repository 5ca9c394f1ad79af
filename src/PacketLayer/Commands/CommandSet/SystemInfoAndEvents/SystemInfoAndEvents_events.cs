/*
 * Lets callers subscribe handlers, per communication target, to three event packets: button,
 * power-off and notification. Each Register method wraps the handler in a new CommandGeneric_Event
 * bound to that event's command code and hands it to the base container through RegisterEvent.
 * Each Unregister method passes only the target and the handler to UnregisterEventFromTarget, with
 * no command code.
 */
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemInfoAndEvents
{
    /// <summary>
    /// Event container for System info and events
    /// </summary>
    public class SystemInfoAndEvents_Events : Generic_EventContainer
    {
        // Button event
        public void RegisterButtonEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<ButtonEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            // A fresh event object is created on every call; nothing here checks for an earlier
            // registration of the same handler.
            var command = new APIcommandPacket.PacketEvent.CommandGeneric_Event<ButtonEvent_Receive>((uint)CommandCodes.SystemInfoAndEvents.ButtonEvent);
            // Attached before RegisterEvent, so the object handed to the container already carries
            // the handler.
            command._OnAsyncDataReceived += dlgOnAsyncDataReceived;
            RegisterEvent(commTarget, command);
        }
        public void UnregisterButtonEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<ButtonEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            // Only the target and the delegate are passed; the button command code plays no part
            // in removal.
            UnregisterEventFromTarget(commTarget, dlgOnAsyncDataReceived);
        }

        // Power off event
        public void RegisterPowerOffEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<PowerOffEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            // Same pattern as the button event with the power-off command code; payloads decode
            // into PowerOffEvent_Receive.
            var command = new APIcommandPacket.PacketEvent.CommandGeneric_Event<PowerOffEvent_Receive>((uint)CommandCodes.SystemInfoAndEvents.PowerOffEvent);
            command._OnAsyncDataReceived += dlgOnAsyncDataReceived;
            RegisterEvent(commTarget, command);
        }
        public void UnregisterPowerOffEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<PowerOffEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            UnregisterEventFromTarget(commTarget, dlgOnAsyncDataReceived);
        }

        // Notification event
        public void RegisterNotificationEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<NotifyEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            // Notification payloads decode into NotifyEvent_Receive, a 32-bit code followed by
            // message text.
            var command = new APIcommandPacket.PacketEvent.CommandGeneric_Event<NotifyEvent_Receive>((uint)CommandCodes.SystemInfoAndEvents.NotificationEvent);
            command._OnAsyncDataReceived += dlgOnAsyncDataReceived;
            RegisterEvent(commTarget, command);
        }
        public void UnregisterNotificationEvent(CommTarget commTarget, APIcommandPacket.PacketEvent.CommandGeneric_Event<NotifyEvent_Receive>.DlgOnAsyncDataReceived dlgOnAsyncDataReceived)
        {
            UnregisterEventFromTarget(commTarget, dlgOnAsyncDataReceived);
        }
    }
}
