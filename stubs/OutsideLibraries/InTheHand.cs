// Stand-in for the 32feet library (InTheHand.Net): a Bluetooth radio made of loopback TCP.
// Peers come from the environment variable INTHEHAND_PEERS, "address=name@host:port" separated by ';';
// connecting to a peer opens a TCP connection to its host:port. Only the members the library calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;

namespace InTheHand.Net
{
    public class BluetoothAddress
    {
        private readonly ulong _value;

        public BluetoothAddress(ulong value)
        {
            _value = value;
        }

        /// <summary>Twelve upper-case hex digits.</summary>
        public override string ToString()
        {
            return _value.ToString("X12");
        }

        public override bool Equals(object obj)
        {
            return obj is BluetoothAddress other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }

    public class BluetoothEndPoint
    {
        public BluetoothAddress Address { get; }
        public Guid Service { get; }

        public BluetoothEndPoint(BluetoothAddress address, Guid service)
        {
            Address = address;
            Service = service;
        }
    }
}

namespace InTheHand.Net.Sockets
{
    public class ClassOfDevice
    {
        public int ValueAsInt32 { get; }

        public ClassOfDevice(int value)
        {
            ValueAsInt32 = value;
        }
    }

    public class BluetoothDeviceInfo
    {
        public BluetoothAddress DeviceAddress { get; }
        public string DeviceName { get; }
        public ClassOfDevice ClassOfDevice { get; }
        internal string Host;
        internal int Port;

        internal BluetoothDeviceInfo(BluetoothAddress address, string name, string host, int port)
        {
            DeviceAddress = address;
            DeviceName = name;
            // Every peer reports class of device 0x1F00 in this stub, whereas 32feet reports the
            // class the remote device advertises.
            ClassOfDevice = new ClassOfDevice(0x1f00);
            Host = host;
            Port = port;
        }

        /// <summary>Reads INTHEHAND_PEERS; an unset variable means no peers.</summary>
        internal static List<BluetoothDeviceInfo> Peers()
        {
            var peers = new List<BluetoothDeviceInfo>();
            var text = Environment.GetEnvironmentVariable("INTHEHAND_PEERS") ?? "";
            foreach (var entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('='), at = entry.LastIndexOf('@'), colon = entry.LastIndexOf(':');
                if (eq < 0 || at < eq || colon < at)
                {
                    continue;
                }
                peers.Add(new BluetoothDeviceInfo(
                    new BluetoothAddress(ulong.Parse(entry.Substring(0, eq), NumberStyles.HexNumber)),
                    entry.Substring(eq + 1, at - eq - 1),
                    entry.Substring(at + 1, colon - at - 1),
                    int.Parse(entry.Substring(colon + 1))));
            }
            return peers;
        }
    }

    public class BluetoothClient : IDisposable
    {
        private TcpClient _client;

        public bool Connected => _client != null && _client.Connected;

        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            return BluetoothDeviceInfo.Peers().ToArray();
        }

        /// <summary>
        /// The four flags are ignored here and only maxDevices caps the list; in 32feet they select
        /// which remembered, authenticated or unknown devices come back.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            var peers = BluetoothDeviceInfo.Peers();
            return peers.GetRange(0, Math.Min(maxDevices, peers.Count)).ToArray();
        }

        /// <summary>Connects to the peer with the end point's address; throws SocketException when none answers.</summary>
        public void Connect(BluetoothEndPoint remoteEndPoint)
        {
            // The end point's Service GUID plays no part here; 32feet opens an RFCOMM connection
            // to that service on the device.
            var peer = BluetoothDeviceInfo.Peers().Find(p => p.DeviceAddress.Equals(remoteEndPoint.Address));
            if (peer == null)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            _client = new TcpClient();
            _client.Connect(peer.Host, peer.Port);
        }

        public NetworkStream GetStream()
        {
            return _client?.GetStream();
        }

        public void Dispose()
        {
            _client?.Close();
            _client = null;
        }
    }
}
