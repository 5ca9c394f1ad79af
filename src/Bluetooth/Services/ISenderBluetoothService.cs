/*
 * Contract for a sender that lists available devices asynchronously and sends string content to
 * one device, reporting success as a bool.
 */
using Bluetooth.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bluetooth.Services
{
    public interface ISenderBluetoothService
    {
        Task<IList<Device>> GetDevices();

        Task<bool> Send(Device device, string content);
    }
}
