/*
 * Tracks event-handler objects registered against communication targets, with one lock shared by
 * all methods and a 500 ms timer. RegisterEvent clones the target and skips the handler if one of
 * the same type is already held for an equal target. Otherwise it calls RegisterCommand with the
 * clone and stores the handler. The timer drops any handler whose target Device no longer equals
 * the device its interface reports as connected, calling UnregisterCommand first, as the three
 * explicit removal methods also do. Unlike Async_API_Base, this timer is not stopped when the list
 * empties.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.PacketEvent;
using System;
using System.Collections.Generic;
using System.Timers;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet
{
    public class Generic_EventContainer
    {
        private List<CommandGeneric_Event_HandleInterface> RegisteredEvent;
        private Timer CleanTimer;
        private object RegisteredEvent_lock = new object();

        protected Generic_EventContainer()
        {
            RegisteredEvent = new List<CommandGeneric_Event_HandleInterface>();
            CleanTimer = new Timer();
            CleanTimer.Elapsed += new ElapsedEventHandler(CleanTimer_Elapsed);
            CleanTimer.AutoReset = true;
            CleanTimer.Interval = 500;
            CleanTimer.Start();
            CleanTimer.Enabled = true;
        }

        private void CleanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (RegisteredEvent_lock)
            {
                for (int i = RegisteredEvent.Count - 1; i >= 0; i--)
                {
                    // Any exception while checking one entry is swallowed, so that entry stays in
                    // the list and is checked again on the next tick.
                    try
                    {
                        // When GetConnectedDevice returns something not equal to the stored
                        // Device, for instance after the interface has switched devices, the
                        // handler is unregistered and removed.
                        if (!RegisteredEvent[i].GetCommTarget().Device.Equals(RegisteredEvent[i].GetCommTarget().commInterface.GetConnectedDevice()))
                        {
                            RegisteredEvent[i].UnregisterCommand();
                            RegisteredEvent.RemoveAt(i);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters every handler regardless of target, newest first, since entries are appended
        /// at the end.
        /// </summary>
        public void UnregisterAllEvents()
        {
            lock (RegisteredEvent_lock)
            {
                for (int i = RegisteredEvent.Count - 1; i >= 0; i--)
                {
                    RegisteredEvent[i].UnregisterCommand();
                    RegisteredEvent.RemoveAt(i);
                }
            }
        }

        public void UnregisterAllEventsFromTarget(CommTarget commTarget)
        {
            lock (RegisteredEvent_lock)
            {
                for (int i = RegisteredEvent.Count - 1; i >= 0; i--)
                {
                    // Matches by CommTarget.Equals, so whatever that method counts as equal
                    // matches, not only the same instance.
                    if (RegisteredEvent[i].GetCommTarget().Equals(commTarget))
                    {
                        RegisteredEvent[i].UnregisterCommand();
                        RegisteredEvent.RemoveAt(i);
                    }
                }
            }
        }

        protected void UnregisterEventFromTarget(CommTarget commTarget, Delegate delegateEvent)
        {
            lock (RegisteredEvent_lock)
            {
                for (int i = RegisteredEvent.Count - 1; i >= 0; i--)
                {
                    if (RegisteredEvent[i].GetCommTarget().Equals(commTarget))
                    {
                        Delegate[] delegateList = RegisteredEvent[i].GetEventInvocationList();
                        // One removal per entry: after it, index i holds another entry.
                        foreach (Delegate item in delegateList)
                        {
                            // Delegate equality applies here: a handler matches when it wraps the
                            // same method on the same target object, even if it is a different
                            // delegate instance.
                            if (item == delegateEvent)
                            {
                                RegisteredEvent[i].UnregisterCommand();
                                RegisteredEvent.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
        }

        protected void RegisterEvent(CommTarget commTarget, CommandGeneric_Event_HandleInterface commandGeneric_Event_Interface)
        {
            lock (RegisteredEvent_lock)
            {
                // The handler is registered with this clone, not with the caller's instance. The
                // duplicate check below still compares against the caller's commTarget.
                CommTarget _commTarget = commTarget.Clone();

                bool EventAlreadyRegistered = false;
                for (int i = RegisteredEvent.Count - 1; i >= 0; i--)
                {
                    // Only one registration per target and kind of event: a second handler of the
                    // same kind for an equal target is not registered and is dropped.
                    if (RegisteredEvent[i].GetCommTarget().Equals(commTarget) && RegisteredEvent[i].GetType() == commandGeneric_Event_Interface.GetType())
                    {
                        EventAlreadyRegistered = true;
                        break;
                    }
                }

                if (!EventAlreadyRegistered)
                {
                    commandGeneric_Event_Interface.RegisterCommand(_commTarget);
                    RegisteredEvent.Add(commandGeneric_Event_Interface);
                }
            }
        }
    }
}
