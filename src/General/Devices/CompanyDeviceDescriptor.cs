using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.General.Devices
{
    /// <summary>
    /// Properties class that describe device.
    /// </summary>
    public class CompanyDeviceDescriptor
    {      
        /// <summary>
        /// Company name.
        /// </summary>
        public string CompanyName = "";        

        /// <summary>
        /// Product name
        /// </summary>
        public string ProductName = "";

        /// <summary>
        /// Product identification number.
        /// </summary>
        public string ProductIDNumber = "";

        /// <summary>
        /// HW version number.
        /// </summary>
        public string HWversionNumber = "";

        /// <summary>
        /// Firmware version number.
        /// </summary>
        public string FWversionNumber = "";

        /// <summary>
        /// Header of communication protocol identificator.
        /// </summary>
        public string CommunicationProtocolIdentificator = "";

        /// <summary>
        /// API packet version (number of command set revision).
        /// </summary>
        public string CommandSetRevision = "";

        /// <summary>
        /// Version of device descriptor revision.
        /// </summary>
        public DeviceDescriptorVersion_t DeviceDescriptorVersion;

        /// <summary>
        /// HW date of production.
        /// </summary>
        public string DateOfManufacture = "";

        /// <summary>
        /// HW type.
        /// </summary>
        public string HWtype = "";

        /// <summary>
        /// HW subtype.
        /// </summary>
        public string HWsubtype = "";

        /// <summary>
        /// Date of firmware compilation.
        /// </summary>
        public string DateOfFWCompilation = "";

        /// <summary>
        /// Serial number of device.
        /// </summary>
        public string SerialNumber = "";

        /// <summary>
        /// Type of firmware version, revision.
        /// </summary>
        public string FWtype = "";
    }
}
