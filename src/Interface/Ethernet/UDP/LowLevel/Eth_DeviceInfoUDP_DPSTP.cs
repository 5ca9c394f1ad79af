/*
 * Describes a device's UDP_DPSTP option: the device's port, its largest UDP payload, an optional
 * activity-request period and a reserved byte. It also records the local endpoint the device was
 * seen on. Eth_DeviceInfoOptionGet fills the shared fields through the constructor and then calls
 * FromBinary with the option's bytes, and MultiEthUDP_APIpacketInterface.GetDevices turns these
 * objects into devices.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    [Serializable]
    public class Eth_DeviceInfoUDP_DPSTP : Eth_DeviceInfoBase
    {
        /// <summary>
        /// The local endpoint through which the device answered. It is matched in
        /// CheckTargetAddresses and Equals, so the same device seen through two adapters counts as
        /// two entries.
        /// </summary>
        public IPEndPoint LocalEndPoint;
        public UInt16 Port;        
        public UInt16 MaxUDPPacketSize;

        public UInt32 ActivityRequestPeriodTimeout = 0;
        public bool ActivityRequestPeriodTimeoutUse = false;

        public byte ReservedFlag;
        public Eth_DeviceInfoUDP_DPSTP(IPEndPoint endPoint,
            IPEndPoint LocalEndPoint,
            FWstate_t fWstate, string Name, byte[] Guid)
            : base(endPoint)
        {
            FWstate = fWstate;
            this.Name = Name;
            this.Guid = Guid;
            this.LocalEndPoint = LocalEndPoint;
            this.InfoType = GetType();
        }

        /// <summary>
        /// Option layout: byte 0 type, bytes 1-2 port, 3-4 maximum UDP packet size, 5-8 activity
        /// timeout, 9 reserved flag. Returns false on a wrong type byte or on fewer than 10 bytes.
        /// </summary>
        public bool FromBinary(List<byte> optionData)
        {
            try
            {
                if (optionData[0] != (byte)DeviceOptionTypes.UDP_DPSTP) return false;

                Port = GetVariable.GetUint16(optionData, 1);
                MaxUDPPacketSize = GetVariable.GetUint16(optionData, 3);
                ActivityRequestPeriodTimeout = GetVariable.GetUint32(optionData, 5);

                // A nonzero period turns on the keep-alive timer that
                // MultiEthUDP_APIpacketInterface.Open sets up from the device's copy of these
                // values.
                if (ActivityRequestPeriodTimeout > 0) ActivityRequestPeriodTimeoutUse = true;
                else ActivityRequestPeriodTimeoutUse = false;

                ReservedFlag = optionData[9];

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Matches on GUID, device endpoint, local endpoint and port, and leaves out
        /// MaxUDPPacketSize, which Equals does compare.
        /// </summary>
        public override bool CheckTargetAddresses(object obj)
        {
            var p = obj as Eth_DeviceInfoUDP_DPSTP;
            if (p == null) return false;

            if (!base.CheckTargetAddresses(p)) return false;

            if (!LocalEndPoint.Equals(p.LocalEndPoint)) return false;

            if (Port != p.Port) return false;

            return true;
        }

        /// <summary>
        /// ActivityRequestPeriodTimeout and ReservedFlag are neither compared nor hashed.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = obj as Eth_DeviceInfoUDP_DPSTP;
            if (p == null) return false;

            if (!base.Equals(p)) return false;

            if (!LocalEndPoint.Equals(p.LocalEndPoint)) return false;

            if (Port != p.Port) return false;

            if (MaxUDPPacketSize != p.MaxUDPPacketSize) return false;

            return true;
        }

        public override int GetHashCode()
        {
            var hashCode = 1544775191;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<IPEndPoint>.Default.GetHashCode(LocalEndPoint);
            hashCode = hashCode * -1521134295 + Port.GetHashCode();
            hashCode = hashCode * -1521134295 + MaxUDPPacketSize.GetHashCode();
            return hashCode;
        }
    }
}
