// Stand-in for the device's system commands (system independent, targets, system info and events).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        public bool AppConnected;
        /// <summary>Set by --held: another application holds the device, so 0x81 is refused until 0x173.</summary>
        public bool HeldByOtherApp;
        public bool Locked;
        public readonly byte[] HwGuid = Guid.NewGuid().ToByteArray();
        private string _appProtocolIdent;

        /// <summary>While locked, only system-independent commands are served; the rest get LOCKED (5).</summary>
        private Reply Refuse(Request request)
        {
            bool systemIndependent = request.Code <= 0x04 || request.Code == 0x81 || request.Code == 0x85;
            return Locked && !systemIndependent ? Reply.Err(5) : null;
        }

        /// <summary>0x81: the fixed form in packet version 1, else the tagged form.</summary>
        [Command(0x81)]
        private Reply DeviceDescriptor(Request request)
        {
            if (HeldByOtherApp)
            {
                return Reply.Err(8);
            }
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
    
        /// <summary>0x02: answers, then goes to the bootloader (0), the application (1) or powers off (FF) after a power-off event.</summary>
        [Command(0x02)]
        private Reply ResetPowerOff(Request request)
        {
            byte state = request.Data[0];
            if (state != 0 && state != 1 && state != 0xFF)
            {
                return Reply.Err(4);
            }
            var reply = Reply.Ok();
            reply.After = () =>
            {
                lock (Sync)
                {
                    if (state == 0xFF)
                    {
                        SendEvent(0x1F2, request.Target, new byte[] { 0 });
                    }
                    else
                    {
                        _appProtocolIdent = _appProtocolIdent ?? ProtocolIdent;
                        ProtocolIdent = state == 0 ? "BootCMD" : _appProtocolIdent;
                    }
                    AppConnected = false;
                    Locked = false;
                }
                DropConnections();
            };
            return reply;
        }

        /// <summary>0x03: unlocks when given the device's own protocol identifier and command-set revision.</summary>
        [Command(0x03)]
        private Reply CommandSetUnlock(Request request)
        {
            if (GetVariable.GetString(request.Data, 0, 16) != ProtocolIdent || GetVariable.GetString(request.Data, 16, 8) != CmdSetRevision)
            {
                return Reply.Err(4);
            }
            Locked = false;
            return Reply.Ok();
        }

        /// <summary>0x04: locks the commands outside the system-independent set.</summary>
        [Command(0x04)]
        private Reply CommandSetLock(Request request)
        {
            Locked = true;
            return Reply.Ok();
        }

        /// <summary>0x85: the device's 16-byte hardware GUID.</summary>
        [Command(0x85)]
        private Reply HwGuidRead(Request request)
        {
            return Reply.Ok(HwGuid);
        }

        /// <summary>0x170: 1 connects the application, 0 disconnects it.</summary>
        [Command(0x170)]
        private Reply AppConnect(Request request)
        {
            if (request.Data.Count < 1 || request.Data[0] > 1)
            {
                return Reply.Err(4);
            }
            AppConnected = request.Data[0] == 1;
            return Reply.Ok();
        }

        /// <summary>0x173: ends the application connection (and any other application's hold), then notifies it.</summary>
        [Command(0x173)]
        private Reply DestroyAppConnection(Request request)
        {
            AppConnected = false;
            HeldByOtherApp = false;
            var notification = new List<byte>();
            PutVariable.PutUint32(ref notification, 1);
            notification.AddRange(Encoding.ASCII.GetBytes("AppConnectionDestroyed"));
            var reply = Reply.Ok();
            reply.After = () => SendEvent(0x1F4, request.Target, notification);
            return reply;
        }
    }
}
