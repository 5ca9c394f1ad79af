using CommunicationLibrary.Communication.General.Devices;


namespace CommunicationLibrary.Communication.General.Target
{
    /// <summary>
    /// Addresses one numbered target inside a device reached through a given interface.
    /// </summary>
    public class CommTarget
    {
        /// <summary>
        /// Device which holds target.
        /// </summary>
        public DeviceBase Device;

        /// <summary>
        /// Interface for communication (can be used only one interface for one device or one target; do not mix interfaces for device and communication target!)
        /// </summary>
        public ICommInterface commInterface;

        /// <summary>
        /// Number of actual communication target
        /// </summary>
        public byte TargetNumber;

        /// <summary>
        /// Type of communication target
        /// </summary>
        public TargetType_t TargetType;

        /// <summary>
        /// State of target
        /// </summary>
        public TargetState_t TargetState;

        /// <summary>
        /// Device properties holder.
        /// </summary>
        public CompanyDeviceDescriptor CompanyDeviceDescriptor;

        /// <summary>
        /// Equality uses only interface identity, device equality and target number; type, state
        /// and descriptor are ignored. Two targets without a device compare equal on the rest.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                lock (this)
                {
                    if (obj is CommTarget ct)
                    {
                        return ct.commInterface == commInterface && Equals(ct.Device, Device) && ct.TargetNumber == TargetNumber;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public CommTarget Clone()
        {
            lock (this)
            {
                return new CommTarget { commInterface = commInterface, Device = Device, TargetNumber = TargetNumber, TargetState = TargetState, TargetType = TargetType, CompanyDeviceDescriptor = CompanyDeviceDescriptor };
            }
        }

        /// <summary>
        /// Hashes the fields Equals compares, so equal targets share a hash code.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 292005325;
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<DeviceBase>.Default.GetHashCode(Device);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<ICommInterface>.Default.GetHashCode(commInterface);
            hashCode = hashCode * -1521134295 + TargetNumber.GetHashCode();
            return hashCode;
        }
    }
}
