using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Bluetooth.Model;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace Bluetooth.Services
{
    /** SenderBluetoothService
     *  It implements the service of retrieving all bluetooth devices in its
     *  surroundung and to connect to a target to stream information.
     *  
     *  @warning
     *  This class requires that .net framework 4.6.1 or above be installed.
     * 
     * @notes
     * 23rd, April 2018 - v1.0.0.3 - The previous version was having issue
     * sending the text data to Bluetooth output module. We needed to flush
     * out the output data to complete the writing process. Flush()
     * function was added.
     * 
     */
    public sealed class SenderBluetoothService : ISenderBluetoothService
    {
        /** GetDevices
         *  It retrieves all bluetooth devices in its range.
         *
         *  @retval [Task<IList<Device>>] The awaitable task that is implemented 
         *  asynchronously to return the requested data
         * 
         */
        public async Task<IList<Model.Device>> GetDevices()
        {
            // DiscoverDevices blocks until the inquiry ends, so it runs on a pool thread to keep
            // the caller free.
            return await Task.Run(() =>
            {
                var devices = new List<Model.Device>();

                using (var client = new BluetoothClient())
                {
                    var deviceInfoArray = client.DiscoverDevices();
                    foreach (var d in deviceInfoArray)
                    {
                        devices.Add(new Model.Device(d));
                    }
                }

                // If nothing answers the inquiry, this is an empty list, not null.
                return devices;
            });
        }


        /** Send
         *  It connects to a bluetooth device and sends a text to it.
         *
         *  @param device - A reference to a bluetooth device to connect to
         *  @param content - A text to send to the device
         *
         *  @retval [Task<bool>] The awaitable task that is implemented 
         *  asynchronously to return whether the text was sent
         *
         */
        public async Task<bool> Send(Model.Device device, string content)
        {
            if (device == null)
                throw new ArgumentNullException("device");
            // An empty string is rejected with the same exception type as null.
            if (string.IsNullOrEmpty(content))
                throw new ArgumentNullException("content");

            return await Task.Run(() =>
            {
                using (var client = new BluetoothClient())
                {
                    // Any failure to connect, open the stream or write ends in the false result
                    // below instead of an exception.
                    try
                    {
                        // The device must offer the service class in _serviceClassId; the
                        // connection goes to that service, not to a port.
                        var endPoint =
                            new BluetoothEndPoint(device.DeviceInfo.DeviceAddress,
                            _serviceClassId);
                        client.Connect(endPoint);

                        var stream = client.GetStream();
                        // The write happens only with a live connection and a stream; otherwise
                        // the result is false.
                        if (client.Connected && stream != null)
                        {
                            var bytes = Encoding.UTF8.GetBytes(content);
                            stream.Write(bytes, 0, bytes.Length);

                            stream.Flush();

                            stream.Close();
                            return true;
                        }
                    }
                    catch { }
                }

                return false;
            });
        }

        #region Member variables

        readonly Guid _serviceClassId;

        #endregion

        #region Constructor and destructor

        public SenderBluetoothService()
        {
            // Every Send on this instance targets this one service class.
            _serviceClassId = new Guid("0e6114d0-8a2e-477a-8502-298d1ff4b4ba");
        }

        #endregion
    }

}
