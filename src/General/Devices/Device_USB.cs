/*
 * Describes a USB device by port name, VID and PID. All three join the base fields in both Equals
 * and GetHashCode.
 */
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// USB device descriptor.
    /// </summary>
    public class Device_USB : DeviceBase
    {
        /// <summary>
        /// Has no initializer, so it can be null. String == and the default comparer both accept
        /// null, and two null ports compare equal and hash alike.
        /// </summary>
        public string Port;

        public ushort VID;
        public ushort PID;

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is Device_USB)
                {
                    return base.Equals(obj) && ((Device_USB)obj).Port == Port && ((Device_USB)obj).VID == VID && ((Device_USB)obj).PID == PID;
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
        public override int GetHashCode()
        {
            int hashCode = -1056063244;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Port);
            hashCode = hashCode * -1521134295 + VID.GetHashCode();
            hashCode = hashCode * -1521134295 + PID.GetHashCode();
            return hashCode;
        }
    }
}
