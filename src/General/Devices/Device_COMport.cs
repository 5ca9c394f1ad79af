/*
 * Describes a device on a COM port, adding a port name and a baud rate that defaults to 9600.
 */
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// COM Port device descriptor.
    /// </summary>
    public class Device_COMport : DeviceBase
    {
        public string Port = "";
        public int Baudrate = 9600;

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is Device_COMport)
                {
                    return base.Equals(obj) && ((Device_COMport)obj).Port == Port && ((Device_COMport)obj).Baudrate == Baudrate;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Port and Baudrate are left out of the hash. Equal objects already agree on the base
        /// fields, so they still share the base hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
