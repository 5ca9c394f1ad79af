/*
 * Describes a device's TCP stream option on top of the shared device fields: the port to connect
 * to, an optional server close timeout and a reserved byte. Eth_DeviceInfoOptionGet builds it from
 * the header values and then calls FromBinary with the option's bytes.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    [Serializable]
    public class Eth_DeviceInfoTCP : Eth_DeviceInfoBase
    {
        public UInt16 Port;

        public UInt32 ServerCloseTimeout = 0;
        public bool ServerCloseTimeoutUse = false;

        public byte ReservedFlag;

        public Eth_DeviceInfoTCP(IPEndPoint endPoint,
            FWstate_t fWstate, string Name, byte[] Guid)
            : base(endPoint)
        {
            FWstate = fWstate;
            this.Name = Name;
            this.Guid = Guid;
            this.InfoType = GetType();
        }

        /// <summary>
        /// Option layout: byte 0 type, bytes 1-2 port, 3-6 close timeout, 7 reserved flag. Returns
        /// false on a wrong type byte or on data shorter than 8 bytes.
        /// </summary>
        public bool FromBinary(List<byte> optionData)
        {
            try
            {
                if (optionData[0] != (byte)DeviceOptionTypes.TCP_stream) return false;

                Port = Utils.Variables.GetVariable.GetUint16(optionData, 1);
                ServerCloseTimeout = Utils.Variables.GetVariable.GetUint32(optionData, 3);

                // A timeout of 0 means the device sets none, so the flag is cleared.
                if (ServerCloseTimeout == 0) ServerCloseTimeoutUse = false;
                else ServerCloseTimeoutUse = true;

                ReservedFlag = optionData[7];

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Adds the port to the base GUID and endpoint match; an argument of another info type
        /// gives false.
        /// </summary>
        public override bool CheckTargetAddresses(object obj)
        {
            var p = obj as Eth_DeviceInfoTCP;
            if (p == null) return false;

            if (!base.CheckTargetAddresses(p)) return false;

            if (Port != p.Port) return false;

            return true;
        }

        /// <summary>
        /// Equality compares only the port on top of the base fields, and so does the hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = obj as Eth_DeviceInfoTCP;
            if (p == null) return false;

            if (!base.Equals(p)) return false;

            if (Port != p.Port) return false;

            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = -1046272914;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            return hashCode;
        }
    }
}
