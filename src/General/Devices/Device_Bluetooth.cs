/*
 * Describes a Bluetooth device reached through a serial port, adding Port and a Baudrate (9600
 * unless set) to the base identity.
 */
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// Bluetooth device descriptor.
    /// </summary>
    public class Device_Bluetooth : DeviceBase
    {
        public string Port = "";
        public int Baudrate = 9600;

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is Device_Bluetooth)
                {
                    return base.Equals(obj) && ((Device_Bluetooth)obj).Port == Port && ((Device_Bluetooth)obj).Baudrate == Baudrate;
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
        /// Port and Baudrate stay out of the hash. Objects that are equal already match on the base
        /// fields, so they still share the base hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
