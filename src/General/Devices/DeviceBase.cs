/*
 * Holds the identity shared by every device kind: a name, an identificator, a protocol type, and
 * the interface and descriptor attached to it. Equals and GetHashCode use only Name, Identificator
 * and ProtocolType. Subclasses that add fields can therefore still hash through base.GetHashCode
 * and keep equal objects on equal hashes.
 */
namespace CommunicationLibrary.Communication.General.Devices
{
    public class DeviceBase
    {
        /// <summary>
        /// Starts at 1. Reads and writes go through ProtocolType under a lock on the instance.
        /// </summary>
        private byte _ProtocolType = 1;

        public ICommInterface ParentCommInterface;
        public string Name = "";
        public string Identificator = "";        
        public CompanyDeviceDescriptor DeviceDescriptor;

        /// <summary>
        /// Do not use this variable outside of class
        /// </summary>
        public byte ProtocolType
        {
            get
            {
                lock (this)
                {
                    return _ProtocolType;
                }
            }
            set
            {
                lock (this)
                {
                    _ProtocolType = value;
                }
            }
        }
        /// <summary>
        /// Joins the two parts with one space even when Identificator is empty, so Name "Probe"
        /// gives "Probe ".
        /// </summary>
        public string NameIdentificator 
        { 
            get
            {
                return Name + " " + Identificator;
            } 
        }

        public override bool Equals(object obj)
        {
            try
            {
                if (obj is DeviceBase device)
                {
                    return device.Identificator == Identificator && device.Name == Name && device.ProtocolType == ProtocolType;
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
            int hashCode = -629017943;
            hashCode = hashCode * -1521134295 + ProtocolType.GetHashCode();
            // The default string comparer hashes a null Name or Identificator to 0 instead of
            // throwing.
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(Identificator);
            return hashCode;
        }
    }
}
