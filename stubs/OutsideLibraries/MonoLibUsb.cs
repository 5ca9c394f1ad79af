// Stand-in for LibUsbDotNet's MonoLibUsb: a USB bus made of loopback TCP.
// Devices come from the environment variable MONOLIBUSB_DEVICES, "VID:PID@host:port" separated by ';'.
// Entry n is bus 1, address n, with one configuration holding bulk IN endpoint 0x81 and bulk OUT endpoint 0x01.
// Each bulk transfer is one message: host to device [endpoint u8][length u16 LE][data if OUT];
// device to host [length u16 LE][data if IN] (for OUT: the count accepted).
// Only the members the library calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using MonoLibUsb.Descriptors;
using MonoLibUsb.Profile;

namespace MonoLibUsb
{
    public class MonoUsbSessionHandle
    {
        /// <summary>
        /// Always false in this stub; a real libusb session handle is invalid when libusb fails to
        /// initialise.
        /// </summary>
        public bool IsInvalid => false;
    }

    public class MonoUsbDeviceHandle
    {
        internal TcpClient Client;

        public bool IsInvalid => Client == null;
        public bool IsClosed { get; private set; }

        public void Close()
        {
            IsClosed = true;
            Client?.Close();
        }

        public void SetHandleAsInvalid()
        {
            Client = null;
        }
    }

    public class MonoUsbConfigHandle
    {
        public bool IsInvalid => false;

        /// <summary>
        /// Empty in this stub, so nothing is freed; LibUsbDotNet releases the native configuration
        /// descriptor here.
        /// </summary>
        public void Close()
        {
        }
    }

    public static class MonoUsbApi
    {
        private const int ErrorNoDevice = -4;
        private const int ErrorTimeout = -7;

        /// <summary>Every profile has configuration 0 only.</summary>
        public static int GetConfigDescriptor(MonoUsbProfileHandle profileHandle, byte configIndex, out MonoUsbConfigHandle configHandle)
        {
            configHandle = new MonoUsbConfigHandle();
            return configIndex == 0 ? 0 : -5;
        }

        /// <summary>Forwards one transfer; 0 on success, -7 when no answer comes in time, -4 when the link is gone.</summary>
        public static int BulkTransfer(MonoUsbDeviceHandle deviceHandle, byte endpoint, byte[] data, int length, out int actualLength, int timeout)
        {
            actualLength = 0;
            if (deviceHandle == null || deviceHandle.IsInvalid || deviceHandle.IsClosed)
            {
                return ErrorNoDevice;
            }
            try
            {
                var client = deviceHandle.Client;
                // The timeout is applied only as a socket receive timeout, so it bounds the wait
                // for the reply but not the write; libusb applies it to the whole transfer.
                client.ReceiveTimeout = timeout;
                var stream = client.GetStream();
                bool isIn = (endpoint & 0x80) != 0;
                var message = new byte[3 + (isIn ? 0 : length)];
                message[0] = endpoint;
                message[1] = (byte)length;
                message[2] = (byte)(length >> 8);
                if (!isIn)
                {
                    Array.Copy(data, 0, message, 3, length);
                }
                stream.Write(message, 0, message.Length);

                var header = ReadExactly(stream, 2);
                int count = header[0] | (header[1] << 8);
                if (isIn)
                {
                    Array.Copy(ReadExactly(stream, count), 0, data, 0, count);
                }
                actualLength = count;
                return 0;
            }
            // Mono reports a receive time-out as WouldBlock.
            catch (IOException e) when (e.InnerException is SocketException se &&
                (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
            {
                return ErrorTimeout;
            }
            catch (Exception)
            {
                return ErrorNoDevice;
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                {
                    throw new EndOfStreamException();
                }
                done += n;
            }
            return buffer;
        }
    }
}

namespace MonoLibUsb.Profile
{
    public class MonoUsbProfileHandle
    {
    }

    public class MonoUsbProfile
    {
        private readonly byte _bus;
        private readonly byte _address;
        private readonly string _host;
        private readonly int _port;

        public MonoUsbDeviceDescriptor DeviceDescriptor { get; }
        public MonoUsbProfileHandle ProfileHandle { get; } = new MonoUsbProfileHandle();

        internal MonoUsbProfile(byte bus, byte address, short vendorId, short productId, string host, int port)
        {
            _bus = bus;
            _address = address;
            _host = host;
            _port = port;
            DeviceDescriptor = new MonoUsbDeviceDescriptor(vendorId, productId);
        }

        public string MakeDevicePath()
        {
            return "usbdev" + _bus + "." + _address;
        }

        /// <summary>Connects to the device's host:port; the handle is invalid when that fails.</summary>
        public MonoUsbDeviceHandle OpenDeviceHandle()
        {
            var handle = new MonoUsbDeviceHandle();
            try
            {
                var client = new TcpClient { NoDelay = true };
                client.Connect(_host, _port);
                handle.Client = client;
            }
            catch (SocketException)
            {
            }
            return handle;
        }
    }

    public class MonoUsbProfileList : IEnumerable<MonoUsbProfile>
    {
        private readonly List<MonoUsbProfile> _profiles = new List<MonoUsbProfile>();

        public int Count => _profiles.Count;

        /// <summary>Reads MONOLIBUSB_DEVICES again; returns the number of devices, or -1 (I/O error) when an entry cannot be read.</summary>
        public int Refresh(MonoUsbSessionHandle sessionHandle)
        {
            _profiles.Clear();
            var text = Environment.GetEnvironmentVariable("MONOLIBUSB_DEVICES") ?? "";
            try
            {
                foreach (var entry in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var parts = entry.Split('@');
                    var ids = parts[0].Split(':');
                    int colon = parts[1].LastIndexOf(':');
                    _profiles.Add(new MonoUsbProfile(1, (byte)(_profiles.Count + 1),
                        (short)ushort.Parse(ids[0], NumberStyles.HexNumber), (short)ushort.Parse(ids[1], NumberStyles.HexNumber),
                        parts[1].Substring(0, colon), int.Parse(parts[1].Substring(colon + 1))));
                }
            }
            catch (Exception)
            {
                _profiles.Clear();
                return -1;
            }
            return _profiles.Count;
        }

        public void Close()
        {
            _profiles.Clear();
        }

        public IEnumerator<MonoUsbProfile> GetEnumerator()
        {
            return _profiles.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace MonoLibUsb.Descriptors
{
    public class MonoUsbDeviceDescriptor
    {
        public readonly short VendorID;
        public readonly short ProductID;
        /// <summary>
        /// Fixed at 1 in this stub rather than read from the device's descriptor.
        /// </summary>
        public readonly byte ConfigurationCount = 1;

        internal MonoUsbDeviceDescriptor(short vendorId, short productId)
        {
            VendorID = vendorId;
            ProductID = productId;
        }
    }

    public class MonoUsbEndpointDescriptor
    {
        public readonly byte bEndpointAddress;
        public readonly byte bmAttributes;

        internal MonoUsbEndpointDescriptor(byte address, byte attributes)
        {
            bEndpointAddress = address;
            bmAttributes = attributes;
        }
    }

    public class MonoUsbAltInterfaceDescriptor
    {
        public readonly List<MonoUsbEndpointDescriptor> EndpointList = new List<MonoUsbEndpointDescriptor>
        {
            new MonoUsbEndpointDescriptor(0x81, 0x02),
            new MonoUsbEndpointDescriptor(0x01, 0x02)
        };
    }

    public class MonoUsbInterface
    {
        public readonly List<MonoUsbAltInterfaceDescriptor> AltInterfaceList = new List<MonoUsbAltInterfaceDescriptor> { new MonoUsbAltInterfaceDescriptor() };
    }

    /// <summary>The one configuration: one interface, one setting, bulk IN 0x81 and bulk OUT 0x01.</summary>
    public class MonoUsbConfigDescriptor
    {
        public readonly List<MonoUsbInterface> InterfaceList = new List<MonoUsbInterface> { new MonoUsbInterface() };

        /// <summary>
        /// The handle is ignored and every descriptor built here has the same fixed layout, where
        /// LibUsbDotNet marshals it from the native descriptor behind the handle.
        /// </summary>
        public MonoUsbConfigDescriptor(MonoUsbConfigHandle configHandle)
        {
        }
    }
}
