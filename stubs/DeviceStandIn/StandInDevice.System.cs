// Stand-in for the device's system commands (system independent, targets, system info and events).
using System.Collections.Generic;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        public bool AppConnected;

        /// <summary>0x81: the fixed form in packet version 1, else the tagged form.</summary>
        [Command(0x81)]
        private Reply DeviceDescriptor(Request request)
        {
            var fields = new[]
            {
                CompanyName, ProductName, "SI-0001", "1.0", "1.0", ProtocolIdent, CmdSetRevision, "2026-01-01",
                "StandIn", "A", "2026-12-01", SerialNumber, AppState ? "App" : "Boot"
            };
            var data = new List<byte>();
            if (PacketVersion == 1)
            {
                var sizes = new[] { 64, 64, 32, 8, 8, 16, 8, 16 };
                for (int i = 0; i < sizes.Length; i++)
                {
                    PutVariable.PutString(ref data, fields[i], sizes[i]);
                }
                return Reply.Ok(data);
            }
            data.Add(3);
            data.Add(2);
            for (int i = 0; i < fields.Length; i++)
            {
                data.Add((byte)(i + 1));
                data.Add((byte)fields[i].Length);
                foreach (char c in fields[i])
                {
                    data.Add((byte)c);
                }
            }
            return Reply.Ok(data);
        }

        /// <summary>0x2A1: the main target 0 and one LIN target.</summary>
        [Command(0x2A1)]
        private Reply Targets(Request request)
        {
            return Reply.Ok(new byte[] { 2, 0, 1, (byte)(AppState ? 2 : 1), 1, 2, 2 });
        }

        /// <summary>0x1F0: 1 while an application is connected, else 0.</summary>
        [Command(0x1F0)]
        private Reply AppConnectionStatus(Request request)
        {
            return Reply.Ok(new[] { (byte)(AppConnected ? 1 : 0) });
        }
    }
}
