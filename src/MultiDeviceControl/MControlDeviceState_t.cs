/*
 * Lists the states a controlled device connection moves through.
 */
namespace CommunicationLibrary.Communication.MultiDeviceControl
{
    public enum MControlDeviceState_t
    {
        NotConnected,
        Connecting,
        Initializing,
        Connected,
        Disconnecting
    };
}
