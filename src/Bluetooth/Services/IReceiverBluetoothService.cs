/*
 * Contract for a receiver that is started with a string-report callback, can be stopped, exposes
 * WasStarted and raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Bluetooth.Services
{
    public interface IReceiverBluetoothService
    {
        bool WasStarted { get; }

        void Start(Action<string> reportAction);
        void Stop();

        event PropertyChangedEventHandler PropertyChanged;
    }
}
