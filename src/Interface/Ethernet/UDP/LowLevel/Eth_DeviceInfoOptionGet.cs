/*
 * Parses a device-info reply into one Eth_DeviceInfoBase per recognised transport option. A fixed
 * header gives the firmware state, name, GUID and option count. A table of 2-byte option lengths
 * follows, then the options back to back. Each option goes to Eth_DeviceInfoUDP_DPSTP or
 * Eth_DeviceInfoTCP, which fill in their own fields. Any exception, including reading past the end
 * of data, makes it return false with an empty list.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Utils.Variables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public class Eth_DeviceInfoOptionGet
    {
        public const byte DeviceInfoType = 1;

        public bool FromBinary(IPEndPoint endPoint, IPEndPoint LocalEndPoint, List<byte> data, out List<Eth_DeviceInfoBase> deviceInfos)
        {
            List<Eth_DeviceInfoBase> deviceInfosPrivate = new List<Eth_DeviceInfoBase>();
            try
            {
                /**********************************************************/
                // Prepare variables
                string name = "";
                byte[] guid = new byte[0];
                int deviceOptionsCount = 0;
                
                // Header layout: byte 0 type, bytes 1-2 firmware state, 3-66 name, 67-83 GUID, 84
                // option count.
                if (data[0] != DeviceInfoType)
                    throw new Exception("Not valid device info type.");


                /**********************************************************/
                // Deserialization

                FWstate_t FWstate = (FWstate_t)GetVariable.GetUint16(data, 1);
                name = GetVariable.GetString(data, 3, 64);
                guid = data.GetRange(67, 17).ToArray();
                deviceOptionsCount = data[84];

                ushort[] deviceOptionLength = new ushort[deviceOptionsCount];

                for (int i = 0; i < deviceOptionsCount; i++)
                {
                    deviceOptionLength[i] = GetVariable.GetUint16(data, 85 + 2 * i);
                }

                // Options start right after the length table: with 2 options the lengths sit at 85
                // and 87, and the first option starts at 89.
                int index = 85 + deviceOptionsCount * 2;

                // The index advances in the loop header. A zero-length entry, a rejected option
                // (the continue) and an unknown type all still move on by that option's length.
                for (int i = 0; i < deviceOptionsCount; index += deviceOptionLength[i], i++)
                {
                    if (deviceOptionLength[i] > 0)
                    {
                        // The first byte of each option names its type, and the option's own
                        // parser checks it again.
                        var optionType = (DeviceOptionTypes)data[index];
                        switch (optionType)
                        {
                            case DeviceOptionTypes.UDP_DPSTP:
                                var di_udp = new Eth_DeviceInfoUDP_DPSTP(endPoint, LocalEndPoint, FWstate, name, guid);
                                if (false == di_udp.FromBinary(data.GetRange(index, deviceOptionLength[i])))
                                    continue;
                                deviceInfosPrivate.Add(di_udp);
                                break;

                            case DeviceOptionTypes.TCP_stream:
                                var di_tcp = new Eth_DeviceInfoTCP(endPoint, FWstate, name, guid);
                                if (false == di_tcp.FromBinary(data.GetRange(index, deviceOptionLength[i])))
                                    continue;
                                deviceInfosPrivate.Add(di_tcp);
                                break;
                            default:

                                break;
                        }
                        
                    }
                }

                deviceInfos = deviceInfosPrivate;
                return true;
            }
            catch
            {
                deviceInfos = new List<Eth_DeviceInfoBase>();
                return false;
            }
        }
    }
}
