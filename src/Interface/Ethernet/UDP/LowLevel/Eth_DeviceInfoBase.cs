/*
 * Holds what a device announced about itself on the network: its name, GUID bytes, firmware state
 * and the endpoint it answered from, plus a NotResponseCount counter. Clone round-trips the object
 * through ObjectSerializer, which is why the class is marked Serializable. CheckTargetAddresses is
 * a looser match than Equals and compares only the GUID and the endpoint.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.Utils.ObjectSerDeser;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    [Serializable]
    public class Eth_DeviceInfoBase
    {
        public const int DeviceInfoType = 1;

        public int NotResponseCount = 0;

        public string Name = "";
        public byte[] Guid = new byte[0];        
        public Type InfoType;

        public Eth_DeviceInfoBase(IPEndPoint endPoint)
        {
            this.endPoint = endPoint;
        }

        /// <summary>
        /// The bytes from SerializeToStream are written into a new MemoryStream and read back as a
        /// new object, which is then cast to this type.
        /// </summary>
        public Eth_DeviceInfoBase Clone()
        {
            var serDes = new ObjectSerializer();
            byte[] serialized = serDes.SerializeToStream(this).ToArray();

            var deSerDes = new ObjectSerializer();
            var ms = new System.IO.MemoryStream();
            ms.Write(serialized, 0, serialized.Length);
            var ret = deSerDes.DeserializeFromStream(ms);

            return (Eth_DeviceInfoBase)ret;
        }

        public IPEndPoint endPoint;
        public FWstate_t FWstate;
        /// <summary>
        /// Two entries point at the same device address when their GUID contents and endpoints
        /// match, even if name or firmware state differ; an argument that is not an
        /// Eth_DeviceInfoBase gives false.
        /// </summary>
        public virtual bool CheckTargetAddresses(object obj)
        {
            var p = obj as Eth_DeviceInfoBase;
            if (p == null) return false;

            if (!Guid.SequenceEqual(p.Guid)) return false;
            if (!endPoint.Equals(p.endPoint)) return false;

            return true;
        }

        /// <summary>
        /// Equality leaves out NotResponseCount and InfoType, and so does the hash code; the GUID
        /// counts by its contents in both.
        /// </summary>
        public override bool Equals(object obj)
        {
            var p = obj as Eth_DeviceInfoBase;
            if (p == null) return false;

            if (Name != p.Name) return false;
            if (!Guid.SequenceEqual(p.Guid)) return false;
            if (!endPoint.Equals(p.endPoint)) return false;
            if (FWstate != p.FWstate) return false;
            
            return true;
        }

        /// <summary>
        /// FWstate is compared in Equals but not hashed. Equal objects still get equal hashes,
        /// while entries that differ only in firmware state collide.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 82237567;
            hashCode = hashCode * -1521134295 + EqualityComparer<IPEndPoint>.Default.GetHashCode(endPoint);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + StructuralComparisons.StructuralEqualityComparer.GetHashCode(Guid);
            return hashCode;
        }
    }
}
