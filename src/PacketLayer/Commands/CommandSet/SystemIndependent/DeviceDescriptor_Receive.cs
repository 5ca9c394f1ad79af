/*
 * Decodes a device descriptor reply in one of two layouts and stores each text item in a public
 * string field. A first byte of 3 followed by a version byte of 2 selects the tagged layout, which
 * is walked item by item as code, length and text. Any other first byte selects the fixed v1
 * layout, read from set offsets. DeviceDescriptorVersion records which layout was chosen. Any
 * exception while decoding, such as an index past the end of the list or an unsupported version,
 * is caught in DecodePacket and leaves Error as ErrParsingError.
 */
using CommunicationLibrary.Communication.General;
using System.Collections.Generic;
using CommunicationLibrary.Communication.Utils.Variables;
using System;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent
{
    public class DeviceDescriptor_Receive : APIcommandPacket.ReceiveDataInterface
    {
        public string CompanyName = "";
        public string ProductName = "";
        public string ProductIDNumber = "";
        public string HWversionNumber = "";
        public string FWversionNumber = "";
        public string CommunicationProtocolIdentificator = "";
        public string CommandSetRevision = "";
        public string DateOfManufacture = "";

        /// <summary>
        /// Only the v2 layout fills these five fields; after a v1 decode they keep their empty
        /// initial value.
        /// </summary>
        public string HWtype = "";
        public string HWsubtype = "";
        public string DateOfFWCompilation = "";
        public string SerialNumber = "";
        public string FWtype = "";
        
        /// <summary>
        /// Set before the layout is decoded, so it still names the chosen layout when decoding then
        /// fails.
        /// </summary>
        public DeviceDescriptorVersion_t DeviceDescriptorVersion;

        /// <summary>
        /// API error code of packet
        /// </summary>
        public ErrorCode Error { get; set; }

        /// <summary>
        /// Decode received packet (fills class variables)
        /// </summary>
        /// <param name="Data">packet's data</param>
        public void DecodePacket(List<byte> Data)
        {
            // Covers both branches: an empty list fails at Data[0], and a truncated v2 list fails
            // inside the item walk, both ending in ErrParsingError.
            try {
                // if first byte set to 3 - indicating descriptor version 2
                if (Data[0] == 3)
                {
                    // Byte 1 carries the descriptor version; the items start at index 2.
                    byte version = Data[1];
                    // currently support only version 2
                    if (version == 2)
                    {
                        DeviceDescriptorVersion = DeviceDescriptorVersion_t.Descriptor_v2;
                        Decode_Descriptor_v2(Data);
                    }
                    else // unsupported version in device
                        throw new Exception();
                }
                // earlier descriptor structure
                else
                {
                    // Any first byte other than 3 means the fixed layout, where byte 0 is already
                    // the first character of CompanyName.
                    DeviceDescriptorVersion = DeviceDescriptorVersion_t.Descriptor_v1;
                    // resolve data in old format
                    CompanyName = GetVariable.GetString(Data, 0, 64);
                    // Offsets are cumulative field widths: 0+64=64, 64+64=128, 128+32=160, then
                    // 168, 176, 192 and 200, so the last field ends at byte 216.
                    ProductName = GetVariable.GetString(Data, 64, 64);
                    ProductIDNumber = GetVariable.GetString(Data, 128, 32);
                    HWversionNumber = GetVariable.GetString(Data, 160, 8);
                    FWversionNumber = GetVariable.GetString(Data, 168, 8);
                    CommunicationProtocolIdentificator = GetVariable.GetString(Data, 176, 16);
                    CommandSetRevision = GetVariable.GetString(Data, 192, 8);
                    DateOfManufacture = GetVariable.GetString(Data, 200, 16);

                    // Error becomes ERR_OK only after all eight reads have succeeded.
                    Error = ErrorCode.ERR_OK;
                }
            }
            catch (Exception e)
            {
                Error = ErrorCode.ErrParsingError;
            }
        }

        /// <summary>
        /// Decode descriptor format from version 2
        /// </summary>
        /// <param name="Data">packet's data</param>
        void Decode_Descriptor_v2(List<byte> Data)
        {
            // Skips the marker byte and the version byte.
            int dataIndex = 2; // indicating to first item starting index in descriptor
            // Each item is a code byte, a length byte and that many text bytes; for example, at
            // index 2 the bytes 0x01, 0x05 and five text bytes fill CompanyName, and the next item
            // starts at 2 + 2 + 5 = 9.
            int dataLen = Data.Count;
            // while not at end of descriptor (not overflowing)
            while (dataIndex < dataLen) {
                // get item length
                int itemLen = Data[dataIndex + 1];
                // decode item
                Decode_ItemFromDescriptor_v2(Data, dataIndex);
                // shift dataIndex to next item
                dataIndex = dataIndex + 2 + itemLen;
            }
            // Reached only when every item was walked without an exception.
            Error = ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Descriptor v2 option codes 
        /// </summary>
        public enum Descriptor_v2_optionCode
        {
            /// <summary>
            /// Each code fills one string field; note that DESC_CODE_PRODUCT_SERIAL_NUMBER fills
            /// ProductIDNumber, while DESC_CODE_SERIAL_NUMBER fills SerialNumber.
            /// </summary>
            DESC_CODE_COMPANY_NAME = 0x01,
            DESC_CODE_PRODUCT_NAME = 0x02,
            DESC_CODE_PRODUCT_SERIAL_NUMBER = 0x03,
            DESC_CODE_HW_VERSION_NUMBER = 0x04,
            DESC_CODE_FW_VERSION_NUMBER = 0x05,
            DESC_CODE_COMMUNICATION_PROTOCOL_IDENTIFICATOR = 0x06,
            DESC_CODE_COMMAND_SET_REVISION = 0x07,
            DESC_CODE_DATE_OF_MANUFACTURE = 0x08,
            DESC_CODE_HW_TYPE = 0x09,
            DESC_CODE_HW_SUBTYPE = 0x0A,
            DESC_CODE_DATE_OF_FW_COMPILATION = 0x0B,
            DESC_CODE_SERIAL_NUMBER = 0x0C,
            DESC_CODE_FW_TYPE = 0x0D,
        };

        /// <summary>
        /// Decode a single item from a descriptor v2
        /// </summary>
        /// <param name="Data">packet's data</param>
        /// <param name="startIndex">index of start of items</param>
        void Decode_ItemFromDescriptor_v2(List<byte> Data, int startIndex)
        {
            byte optionCode = Data[startIndex];
            // The length is one byte, so a single item carries at most 255 text bytes.
            byte itemLen = Data[startIndex + 1];

            // Casting an unlisted byte to the enum does not throw; such codes reach the default
            // case and are skipped, while the caller still advances past their length.
            Descriptor_v2_optionCode option = (Descriptor_v2_optionCode)optionCode;

            // Read before the switch, so the text is decoded even for codes that are then ignored.
            string item = GetVariable.GetString(Data, startIndex + 2, itemLen);
            switch (option)
            {
                // A repeated code overwrites the earlier value, so the last occurrence in the
                // descriptor wins.
                case Descriptor_v2_optionCode.DESC_CODE_COMPANY_NAME:
                    CompanyName = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_PRODUCT_NAME:
                    ProductName = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_PRODUCT_SERIAL_NUMBER:
                    ProductIDNumber = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_HW_VERSION_NUMBER:
                    HWversionNumber = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_FW_VERSION_NUMBER:
                    FWversionNumber = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_COMMUNICATION_PROTOCOL_IDENTIFICATOR:
                    CommunicationProtocolIdentificator = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_COMMAND_SET_REVISION:
                    CommandSetRevision = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_DATE_OF_MANUFACTURE:
                    DateOfManufacture = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_HW_TYPE:
                    HWtype = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_HW_SUBTYPE:
                    HWsubtype = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_DATE_OF_FW_COMPILATION:
                    DateOfFWCompilation = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_SERIAL_NUMBER:
                    SerialNumber = item; break;
                case Descriptor_v2_optionCode.DESC_CODE_FW_TYPE:
                    FWtype = item; break;
                // ignore other option codes
                default: break;
            }    
        }
    }
}
