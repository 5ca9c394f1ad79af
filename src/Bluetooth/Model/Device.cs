using InTheHand.Net.Sockets;

namespace Bluetooth.Model
{
    /// <summary>
    /// A Bluetooth device found by the sender service; keeps the discovery information it was made from.
    /// </summary>
    public class Device
    {
        public BluetoothDeviceInfo DeviceInfo { get; }

        public Device(BluetoothDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }
    }
}
