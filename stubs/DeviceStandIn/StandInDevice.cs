// Stand-in for one of the maker's devices: it keeps its state in memory and answers what it
// is asked, over the transports its options start. Framing uses the library's own PacketReceiver and
// PacketByteStreamCreator; command handling is this stand-in's own code, one method per command code
// (marked [Command(code)] in the StandInDevice.*.cs files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;

namespace DeviceStandIn
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandAttribute : Attribute
    {
        public readonly uint Code;

        public CommandAttribute(uint code)
        {
            Code = code;
        }
    }

    /// <summary>One request as the device sees it: the full command code (v1 codes remapped in app state).</summary>
    public class Request
    {
        public uint Code;
        public ushort Id;
        public byte Target;
        public List<byte> Data;
        public Link Link;
    }

    /// <summary>A reply: error byte and payload; After runs once the reply has gone out.</summary>
    public class Reply
    {
        public byte Error;
        public List<byte> Data = new List<byte>();
        public Action After;

        public static Reply Ok(IEnumerable<byte> data = null)
        {
            return new Reply { Data = data == null ? new List<byte>() : data.ToList() };
        }

        public static Reply Err(byte error)
        {
            return new Reply { Error = error };
        }
    }

    /// <summary>One connection to the host; packets are escaped on streams (Coded) and raw on datagrams.</summary>
    public abstract class Link
    {
        public virtual bool Coded => true;
        public abstract void Send(byte[] packet);
        public abstract void Close();
    }

    /// <summary>A byte stream that carries escaped frames both ways (TCP, TLS, serial).</summary>
    public class StreamLink : Link
    {
        private readonly Stream _stream;
        private readonly object _writeLock = new object();

        public StreamLink(StandInDevice device, Stream stream)
        {
            _stream = stream;
            var receiver = new PacketReceiver();
            receiver.OnPacketReceived += p => device.Handle(this, p);
            // Registered before it reads, so that a drop after any request it answers reaches it.
            device.AddLink(this);
            new Thread(() =>
            {
                var buffer = new byte[1024];
                try
                {
                    int n;
                    while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            receiver.ReceivingProcessDecodingInputStream(buffer[i]);
                        }
                    }
                }
                catch (Exception)
                {
                }
                device.RemoveLink(this);
            }) { IsBackground = true }.Start();
        }

        public override void Send(byte[] packet)
        {
            lock (_writeLock)
            {
                try
                {
                    _stream.Write(packet, 0, packet.Length);
                    _stream.Flush();
                }
                catch (Exception)
                {
                }
            }
        }

        public override void Close()
        {
            _stream.Close();
        }
    }

    public partial class StandInDevice : IDisposable
    {
        /// <summary>Packet version of every packet the device sends (1, 2 or 3).</summary>
        public int PacketVersion = 3;
        public string CompanyName = "StandIn Devices";
        public string ProductName = "StandIn";
        public string ProtocolIdent = "StandInApp";
        public string CmdSetRevision = "1.0";
        public string SerialNumber = "SN000001";

        /// <summary>Serializes command handling and events; every handler runs under it.</summary>
        public readonly object Sync = new object();

        private readonly List<Link> _links = new List<Link>();
        private readonly List<Action> _stops = new List<Action>();
        private readonly Dictionary<uint, MethodInfo> _handlers = new Dictionary<uint, MethodInfo>();
        private readonly List<KeyValuePair<string, string>> _options = new List<KeyValuePair<string, string>>();

        public bool AppState => ProtocolIdent != "BootCMD";

        public StandInDevice(params string[] args)
        {
            foreach (var method in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                foreach (CommandAttribute attribute in method.GetCustomAttributes(typeof(CommandAttribute), false))
                {
                    _handlers[attribute.Code] = method;
                }
            }
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                string value = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "";
                _options.Add(new KeyValuePair<string, string>(name, value));
                switch (name)
                {
                    case "--version": PacketVersion = int.Parse(value); break;
                    case "--product": ProductName = value; break;
                    case "--protocol": ProtocolIdent = value; break;
                    case "--held": HeldByOtherApp = true; break;
                    case "--part-size": MaxPartSize = ushort.Parse(value); break;
                    case "--keepalive": KeepAliveTimeout = uint.Parse(value); break;
                }
            }
        }

        /// <summary>Values of an option given once or more, in order.</summary>
        private List<string> OptionValues(string name)
        {
            return _options.Where(o => o.Key == name).Select(o => o.Value).ToList();
        }

        /// <summary>The value of an option given last, or null when it is not given.</summary>
        private string Option(string name)
        {
            return OptionValues(name).LastOrDefault();
        }

        /// <summary>Starts every transport named in the options; returns lines saying where each listens.</summary>
        public List<string> Start()
        {
            var started = new List<string>();
            var tcp = Option("--tcp");
            if (tcp != null)
            {
                started.Add("tcp 127.0.0.1:" + StartTcp(int.Parse(tcp)));
            }
            foreach (var path in OptionValues("--serial"))
            {
                started.Add("serial " + StartSerial(path));
            }
            var rfcomm = Option("--rfcomm");
            if (rfcomm != null)
            {
                started.Add("rfcomm 127.0.0.1:" + StartRfcomm(int.Parse(rfcomm)));
            }
            var usb = Option("--usb");
            if (usb != null)
            {
                started.Add("usb 127.0.0.1:" + StartUsb(int.Parse(usb)));
            }
            var udp = Option("--udp");
            if (udp != null)
            {
                started.Add("udp 0.0.0.0:" + StartUdp(udp == "" ? 50000 : int.Parse(udp)));
            }
            var tls = Option("--tls");
            if (tls != null)
            {
                started.Add("tls 127.0.0.1:" + StartTls(int.Parse(tls)));
            }
            return started;
        }

        /// <summary>Registers what stops a transport on Dispose.</summary>
        public void OnStop(Action stop)
        {
            lock (_stops)
            {
                _stops.Add(stop);
            }
        }

        public void AddLink(Link link)
        {
            lock (_links)
            {
                _links.Add(link);
            }
        }

        public void RemoveLink(Link link)
        {
            lock (_links)
            {
                _links.Remove(link);
            }
        }

        /// <summary>Closes every connection, as a device that drops its links.</summary>
        public void DropConnections()
        {
            List<Link> links;
            lock (_links)
            {
                links = _links.ToList();
                _links.Clear();
            }
            links.ForEach(l => l.Close());
        }

        public void Dispose()
        {
            lock (_stops)
            {
                _stops.ForEach(s => s());
                _stops.Clear();
            }
            DropConnections();
        }

        /// <summary>A line on standard input: "button INDEX 0|1" sends a button event.</summary>
        public string Input(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 3 && words[0] == "button")
            {
                SendEvent(0x1F1, 0, new[] { byte.Parse(words[1]), byte.Parse(words[2]) });
                return "sent button " + words[1] + " " + words[2];
            }
            return "unknown input: " + line;
        }

        /// <summary>Decodes one received packet, runs its handler and answers in the device's packet version.</summary>
        public void Handle(Link link, object packet)
        {
            var request = new Request { Link = link };
            if (packet is Packet_v3 p3)
            {
                request.Code = p3.Command; request.Id = p3.DataIdentificator; request.Target = p3.Target; request.Data = p3.Data;
            }
            else if (packet is Packet_v2 p2)
            {
                request.Code = p2.Command; request.Id = p2.DataIdentificator; request.Data = p2.Data;
            }
            else if (packet is Packet_v1 p1)
            {
                request.Code = p1.Command; request.Id = p1.DataIdentificator; request.Data = p1.Data;
                if (AppState && (request.Code & 0x7F) >= 0x10)
                {
                    request.Code += 0x100;
                }
            }
            else
            {
                return;
            }

            Reply reply;
            lock (Sync)
            {
                try
                {
                    reply = Refuse(request) ?? (_handlers.TryGetValue(request.Code, out var handler)
                        ? (Reply)handler.Invoke(this, new object[] { request })
                        : Reply.Err(1));
                }
                catch (TargetInvocationException)
                {
                    reply = Reply.Err(4);
                }
            }
            link.Send(Encode(request.Code, request.Id, request.Target, reply.Error, reply.Data, link.Coded));
            reply.After?.Invoke();
        }

        /// <summary>Sends an unprompted packet (an event) to every connection.</summary>
        public void SendEvent(uint code, byte target, IEnumerable<byte> data)
        {
            List<Link> links;
            lock (_links)
            {
                links = _links.ToList();
            }
            foreach (var link in links)
            {
                link.Send(Encode(code, 0, target, 0, data.ToList(), link.Coded));
            }
        }

        private byte[] Encode(uint code, ushort id, byte target, byte error, List<byte> data, bool coded)
        {
            var creator = new PacketByteStreamCreator();
            switch (PacketVersion)
            {
                case 1:
                    var p1 = new Packet_v1 { Command = (byte)code, DataIdentificator = id, ErrorCode = error, Data = data };
                    return coded ? creator.CreateCodedPacket(p1) : creator.CreatePacket(p1);
                case 2:
                    var p2 = new Packet_v2 { Command = code, DataIdentificator = id, ErrorCode = error, Data = data };
                    return coded ? creator.CreateCodedPacket(p2) : creator.CreatePacket(p2);
                default:
                    var p3 = new Packet_v3 { Target = target, Command = code, DataIdentificator = id, ErrorCode = error, Data = data };
                    return coded ? creator.CreateCodedPacket(p3) : creator.CreatePacket(p3);
            }
        }
    }
}
