/*
 * Pairs a device with the error code of an operation on it, so both come back to the caller as one
 * value.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;


namespace CommunicationLibrary.Communication.Interface
{
    public class ErrorDeviceResult
    {
        public DeviceBase device;
        public ErrorCode error;

        public ErrorDeviceResult(DeviceBase device, ErrorCode error)
        {
            this.device = device;
            this.error = error;
        }
    }
}
