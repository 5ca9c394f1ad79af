/*
 * Holds the arguments one InterfacePool thread receives when it connects to a known device: the
 * device itself, a Rendezvous object for synchronising with the other threads, and an index into
 * the opening results.
 */
using CommunicationLibrary.Communication.Utils.ThreadSynchronization;
using CommunicationLibrary.Communication.General.Devices;

namespace CommunicationLibrary.Communication.Interface
{
    /// <summary>
    /// Start parameters for InterfacePool while establishping connection with known devices.
    /// </summary>
    public class InterfacePoolThreadStartParam
    {
        public DeviceBase device;
        public Rendezvous randezvous;
        public int OpeningResultIndex;

        public InterfacePoolThreadStartParam(DeviceBase device, Rendezvous randezvous, int OpeningResultIndex)
        {
            this.device = device;
            this.randezvous = randezvous;
            this.OpeningResultIndex = OpeningResultIndex;
        }
    }
}
