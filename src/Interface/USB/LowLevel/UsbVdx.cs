using System;
using System.Diagnostics;
using System.Threading;
using System.Linq;

using Microsoft.Win32;
using OsUtil = CommunicationLibrary.Communication.Utils.OsUtil.OsUtil;
using Fifo = CommunicationLibrary.Communication.Utils.FIFO.Fifo;
using CommunicationLibrary.Communication.Interface.USB.LowLevel.WinUSB;
using CommunicationLibrary.Communication.Interface.USB.LowLevel.LibUSB;
using Microsoft.Win32.SafeHandles;
using static CommunicationLibrary.Communication.Interface.USB.LowLevel.WinUSB.WinUsbCommunications;
using CommunicationLibrary.Communication.General.Devices;

namespace CommunicationLibrary.Communication.Interface.USB.LowLevel
{
	/// <summary>
	/// This class is a root class for common "Process And Get I/O data communication to/from USB device".
	/// </summary>
	public class UsbVdx
	{
		/// <summary>
		/// Each FIFO holds 131072 bytes (128 KiB), one for sending and one for receiving.
		/// </summary>
		private const int FifoSize = 131072; // The size of USB receiving/sending FIFO.
		/// <summary>
		/// The same time-out is passed to both the libusb device and WinUSB initialization.
		/// </summary>
		private const uint PipeTimeout = 200; // Time-out from send or receive data operation. Set for 200ms.
		private const string DeviceInterfaceGuid = "{a5dcbf10-6530-11d2-901f-00c04fb951ed}";
		private readonly DeviceManagement _devManagement;
		private WinUsbCommunications.SafeWinUsbHandle _winUsbHandle;
		private SafeFileHandle _deviceHandle;
		private readonly WinUsbCommunications _myWinUsbCommunications;
		private DeviceInfo _myDeviceInfo;
		private readonly LibUsbDevice _libUsBdev;
		private Thread _usbCommunicationThread;
		private readonly Fifo _sendingFifo;
		private readonly Fifo _receivingFifo;
		public delegate void DlgOnUsBcommunicationError(); // Delegate for run-time error in function "RunUSBcommunication" from parallel thread.
		public event DlgOnUsBcommunicationError OnUsBcommunicationError; // This event is called from "usbCommunicationThread" in case that occur Exception, for example remove USB device from computer. 
		public delegate void DlgOnUsBcommunicationClosed(); // Delegate for Close current USB connection.
		public event DlgOnUsBcommunicationClosed OnUsBcommunicationClosed; // This event is called from "usbCommunicationThread" in case that USB connection is closed.
		public delegate void DlgOnReceiveBufferNotFreeSignal(); // Delegate for signalling, that the receiving buffer is not empty.
		public event DlgOnReceiveBufferNotFreeSignal OnReceiveBufferNotFreeSignal;
		private readonly object _sendSync = new object();
		private readonly object _receiveSync = new object();
		private readonly object _errorEventLock = new object();
		private string _openedUsBdevicePath = "";
		private object _IsConnectedLock = new object();
		private bool _IsConnected = false;

		/// <summary>
		/// The constructor creates FIFO buffers and the objects for the low-level communication.
		/// </summary>
		public UsbVdx()
		{
			_sendingFifo = new Fifo(FifoSize);
			_receivingFifo = new Fifo(FifoSize);
			// On Mono only the libusb object exists and the WinUSB fields stay null, so every
			// WinUSB path must sit behind the same IsRunningOnMono check.
			if (OsUtil.IsRunningOnMono)
			{
				_libUsBdev = new LibUsbDevice(PipeTimeout);
				return;
			}
			_myDeviceInfo = new DeviceInfo();
			_devManagement = new DeviceManagement();
			_myWinUsbCommunications = new WinUsbCommunications();
		}

		/// <summary>
		/// The communication thread, the caller and the higher-level interface all read this flag,
		/// so it has its own lock. Setting it false is how Close asks the communication thread to
		/// stop.
		/// </summary>
		public bool IsConnected
        {
			get {
				lock(_IsConnectedLock)
                {
					return _IsConnected;
                }
            }
			private set {
				lock (_IsConnectedLock)
				{
					_IsConnected = value;
				}
			}
        }
		/// <summary>
		/// The method detecting devices specified by VID and PID. 
		/// </summary>
		/// <param name="usbVid">Vendor ID number as WORD.</param>
		/// <param name="usbPid">Product ID number as WORD.</param>
		/// <returns>string[] Array of found DevicePath</returns>
		public string[] FindDevices(ushort usbVid, ushort usbPid)
		{
            if (OsUtil.IsRunningOnMono)
            {
				return _libUsBdev.FindLibUsBdevices(usbVid, usbPid);
			}
            else
            {
				var infoGuid = new Guid(DeviceInterfaceGuid); // Create GUID from "DeviceInterfaceGuid".
				return _devManagement.FindDevicesFromGuid(infoGuid, usbVid, usbPid); // Pass GUID and VID + PID to the method.
			}
		}

		/// <summary>
		/// Returns one entry per path from FindDevices, in the same order, and an empty array when
		/// nothing matches.
		/// </summary>
		public Device_USB[] GetAccessibleDevicesUsb(ushort vid, ushort pid)
        {
			string[] device_list = this.FindDevices(vid, pid) ?? new string[0];

			Device_USB[] devices = new Device_USB[device_list.Length];
            for (int i = 0; i < devices.Length; i++)
            {
				devices[i] = new Device_USB
				{
					Port = device_list[i]
				};

				string product_name, serial_no;
                try
                {
					if(OsUtil.IsRunningOnMono)
                    {
						LibUSB.LibUsbDevice.LibUsBproductNameSerialNameFromName(device_list[i], out product_name, out serial_no);
					}
                    else
                    {
						string regKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\USB\\VID_" + vid.ToString("X4") + "&PID_" + pid.ToString("X4");
						// Windows device paths are '#'-separated. The third field is used as the
						// serial number and as the registry subkey under the VID/PID key. A path
						// with fewer fields throws and falls into the catch.
						serial_no = device_list[i].Split('#')[2];
						// Registry.GetValue gives null both for a missing subkey and for a missing
						// value, and either case falls back to a fixed name.
						product_name = (string)Registry.GetValue(regKey + "\\" + serial_no, "FriendlyName", null) ?? "Jaltetec device";
					}
                }
                catch
                {
					// A failed name lookup still yields a device entry, with an empty identifier
					// and the raw path as its name.
					serial_no = "";
					product_name = device_list[i];
				}
				devices[i].Identificator = serial_no;
				devices[i].Name = product_name;
				devices[i].VID = vid;
				devices[i].PID = pid;
			}
			return devices;
        }

		/// <summary>
		/// This method setup supplied device, create threads, comm objects and all other to run USB communication. 
		/// </summary>
		/// <param name="devicePathName"></param>
		/// <returns>True on success, False if fail.</returns>
		public bool Open(string devicePathName)
		{
			if (devicePathName == null)
			{
				return false;
			}
			// While connected, this returns true only for the same path. A different path is
			// refused and the current link stays open.
			if(IsConnected)
            {
				return (_openedUsBdevicePath.Equals(devicePathName) && IsConnected);
            }
			// A communication thread still releasing the previous link is waited for, so it cannot
			// close the handles opened below.
			if (_usbCommunicationThread != null && _usbCommunicationThread != Thread.CurrentThread)
			{
				_usbCommunicationThread.Join();
			}
			try
            {
				bool deviceInitialized = false;
                if (OsUtil.IsRunningOnMono)
                {
					deviceInitialized = _libUsBdev.OpenLibUsbDevice(devicePathName);
				}
                else
                {
					IsConnected = false; // Pre-set flag to False because can be True after previous usage.

					// Serial connection system device detection
					_winUsbHandle = new WinUsbCommunications.SafeWinUsbHandle(); // Create handle for the device to be used by WinUSB API
					_deviceHandle = _myWinUsbCommunications.GetDeviceHandle(devicePathName); // Create handle for the device to be used by Win32 API

					if (!_deviceHandle.IsInvalid)
					{
						deviceInitialized = _myWinUsbCommunications.InitializeDevice(_deviceHandle, ref _winUsbHandle, ref _myDeviceInfo, PipeTimeout);
						// Only this part of if contruction is successfull, interface is initialized.
						// Otherwise both handles are released before the failure is returned.
						if (!deviceInitialized || ((_myDeviceInfo.BulkOutPipe <= 0 || _myDeviceInfo.BulkInPipe <= 0) || (_winUsbHandle.IsClosed)))
						{
							_myWinUsbCommunications.CloseDeviceHandle(_deviceHandle, _winUsbHandle);
							return false;
						}
					}
					else
					{
						IsConnected = false;
						_myWinUsbCommunications.CloseDeviceHandle(_deviceHandle, _winUsbHandle);
						_deviceHandle.Close();
						_deviceHandle.Dispose();
						_winUsbHandle.Close();
						_winUsbHandle.Dispose();
					}
				}
				// Device detection succesfully finished.
				if (!deviceInitialized)
				{
					return false;
				}
				// The flag must be set before the thread starts, because RunUsBcommunication
				// returns at once when IsConnected is false.
				IsConnected = true; // Set USB connection to connected state.
				_openedUsBdevicePath = devicePathName; // Save assigned device path for future use.
				// Clearing both FIFOs keeps bytes from an earlier session from being sent or
				// reported.
				_sendingFifo.Clear();
				_receivingFifo.Clear();
				// A background thread does not keep the process alive on exit.
				_usbCommunicationThread = new Thread(RunUsBcommunication)
				{
					IsBackground = true
				};
				_usbCommunicationThread.Start(); // Run USB communication in the parallel thread.
				return true;

			}
            catch (Exception)
            {
				IsConnected = false;
				return false;
			}
		}

		/// <summary>
		/// Close selected USB device.
		/// </summary>
		public void Close()
		{
			// Does nothing when the communication thread has already ended, since that thread
			// clears the flag itself.
			if (!IsConnected)
			{
				return;
			}
			// Clearing the flag ends the loop in RunUsBcommunication. Join then waits until its
			// finally block has released the handles and raised OnUsBcommunicationClosed; called
			// from that thread itself (an event handler), there is nothing to wait for.
			IsConnected = false;

			if (_usbCommunicationThread != null && _usbCommunicationThread != Thread.CurrentThread)
			{
				try
				{
					_usbCommunicationThread.Join(); // In case that thread is not running, and throw exception Join ocures error. So handle errors.
				}
				catch
				{
					// ignored
				}
			}
		}
		/// <summary>
		/// Write data to Outputl FIFO buffer.
		/// </summary>
		/// <param name="dataToSend"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public void SendData(byte[] dataToSend, int offset, int size)
		{
            try
            {
				Monitor.Enter(_sendSync);

				// offset + size is checked only against the array end, and size 0 writes nothing.
				// Any failure here goes to OnUsBcommunicationError instead of being thrown to the
				// caller.
				var length = offset + size;
				if (length > dataToSend.Length)
				{
					throw new IndexOutOfRangeException();
				}
				for (var i = offset; i < length; i++)
				{
					_sendingFifo.Write(dataToSend[i]);
				}
			}
            catch
            {
				lock (_errorEventLock)
				{
					OnUsBcommunicationError?.Invoke();
				}
			}
            finally
            {
				Monitor.Exit(_sendSync);
			}
		}
		/// <summary>
		///  Read data from receiving FIFO.
		/// </summary>
		/// <param name="count">The size of data to read.</param>
		/// <returns>This function return byte array with exact number of read bytes. NULL return means error during read data.</returns>
		public byte[] ReadData(int count)
		{
			try
			{
				// Unlike SendData, errors reach the caller: a count larger than the FIFO content
				// throws FieldAccessException, and count 0 returns an empty array.
				Monitor.Enter(_receiveSync);
				var readedData = new byte[count];
				for (var i = 0; i < count; i++)
				{
					if (!_receivingFifo.Read(out readedData[i])) // Read FIFO and save read value to "readed_data"
                    {
						throw new FieldAccessException();
					}
				}
				return readedData;
			}
			finally
			{
				Monitor.Exit(_receiveSync);
			}
		}
		/// <summary>
		/// Returns the amount of data in the receive FIFO buffer.
		/// </summary>
		/// <returns>Number of bytes in buffer.</returns>
		public int InputDataCount()
		{
			return _receivingFifo.GetFullSize();
		}

		/// <summary>
		/// This method helds USB high-speed data transfer and is running in a parallel thread.
		/// </summary>
		private void RunUsBcommunication()
		{
			try // All code in this procedure is surrounded so that any exception ends the communication and the device is released.
            {
				if (!IsConnected) // If variable usb_conn is not true, no device connection is established and in consequence no thread should be running.
				{
					return;
				}
				// Transfers use 64-byte buffers, so an outgoing data frame is one type byte plus
				// up to 63 payload bytes.
				const int bufferInSize = 64;
				var dataToRead = new byte[bufferInSize];
				uint bytesRead = 0;
				const int bufferOutSize = 64;
				var dataToSend = new byte[bufferOutSize];
				uint bytesSent = 0;
				var jaltetecBuffer = new byte[bufferOutSize];
				uint jaltetecBufferSize = 0;
				const byte transTypeRead = 0x81; // Transfer type of the read request.
				const byte transTypeWrite = 0x01; // Transfer type of the data write.
				const long sendTimeout = 5; // Maximum time in ms between two sends of buffered data.
				Stopwatch _timerSinceLastSend = Stopwatch.StartNew();
				bool success;
				while (IsConnected) // In loop is sending the read request into the device.
				{
					// The reader is signalled on every cycle while bytes remain, so data left in
					// the FIFO is picked up even when nothing new arrives.
					if (_receivingFifo.GetFullSize() > 0)
					{
						OnReceiveBufferNotFreeSignal?.Invoke();
					}
					// Each cycle sends a one-byte read request first, then reads up to 64 bytes of
					// reply.
					dataToSend[0] = transTypeRead;
					if (OsUtil.IsRunningOnMono)
					{
						_libUsBdev.LibUsbSendDataViaBulkTransfer(1, dataToSend, out bytesSent, out success);
					}
					else
					{
						_myWinUsbCommunications.SendDataViaBulkTransfer(_winUsbHandle, _myDeviceInfo, 1, dataToSend, ref bytesSent, out success);
					}
					if (!success)
					{
						lock (_errorEventLock)
						{
							OnUsBcommunicationError?.Invoke(); // Call external delegate function
							// The break leaves the polling loop, and the finally block then closes
							// the handles and also raises OnUsBcommunicationClosed.
							break; // Ends the frame sending loop.
						}
					}
					if (OsUtil.IsRunningOnMono)
					{
						_libUsBdev.LibUsbReceiveDataViaBulkTransfer(bufferInSize, ref dataToRead, out bytesRead, out success);
					}
					else
					{
						_myWinUsbCommunications.ReceiveDataViaBulkTransfer(_winUsbHandle, _myDeviceInfo, bufferInSize, ref dataToRead, ref bytesRead, out success);
					}
					if (!success)
					{
						lock (_errorEventLock)
						{
							OnUsBcommunicationError?.Invoke(); // Call external delegate function
							break;
						}
					}
					// bytesRead can be 0 when the device has nothing to report.
					for (var i = 0; i < bytesRead; i++)
					{
						_receivingFifo.Write(dataToRead[i]); // Write data read from device to FIFO buffer.
					}
					Thread.Sleep(1); // wait 1 ms for data
					var timeSinceLastSend = _timerSinceLastSend.ElapsedMilliseconds;
					// Sending starts when at least 63 bytes (one full frame payload) are queued or
					// 5 ms have passed since the last check. For example, 10 queued bytes leave on
					// the first cycle after 5 ms, and 200 bytes leave 63 per cycle. The timer
					// restarts even when nothing is queued.
					if (_sendingFifo.GetFullSize() >= (bufferOutSize - 1) || timeSinceLastSend >= sendTimeout)
                    {
						_timerSinceLastSend.Stop();
						_timerSinceLastSend = Stopwatch.StartNew();
						if (_sendingFifo.GetFullSize() > 0)
						{
							jaltetecBuffer[0] = transTypeWrite;
							jaltetecBufferSize = 1;
							// Fills from index 1 until the frame holds 64 bytes or the FIFO is
							// empty.
							while (jaltetecBufferSize < bufferOutSize && _sendingFifo.GetFullSize() > 0) // The sensed FIFO is not empty.
							{
								_sendingFifo.Read(out jaltetecBuffer[jaltetecBufferSize]);
								jaltetecBufferSize++;
							}
							if (OsUtil.IsRunningOnMono)
							{
								_libUsBdev.LibUsbSendDataViaBulkTransfer((int)jaltetecBufferSize, jaltetecBuffer, out bytesSent, out success);
							}
							else
							{
								_myWinUsbCommunications.SendDataViaBulkTransfer(_winUsbHandle, _myDeviceInfo, jaltetecBufferSize, jaltetecBuffer, ref bytesSent, out success);
							}
							if (!success)
							{
								lock (_errorEventLock)
								{
									OnUsBcommunicationError?.Invoke(); // Call external delegate function
									break; // Ends the frame sending loop.
								}
							}
						}
					}
				}
			}
            catch
            {
				// A transfer that throws, e.g. on a removed device, is reported like a failed one.
				lock (_errorEventLock)
				{
					OnUsBcommunicationError?.Invoke();
				}
			}
            finally
            {
				// The FIFOs are cleared under the same locks as SendData and ReadData, so a clear
				// never interleaves with a caller's read or write.
				lock (_sendSync)
				{
					_sendingFifo.Clear();
				}
				lock (_receiveSync)
				{
					_receivingFifo.Clear();
				}
				_openedUsBdevicePath = "";
				// The flag is cleared before the handles close, so IsConnected callers stop using
				// the device first.
				IsConnected = false;
                if (OsUtil.IsRunningOnMono)
                {
					_libUsBdev.CloseLibUsbDeviceHandle();
				}
                else
                {
					_myWinUsbCommunications.CloseDeviceHandle(_deviceHandle, _winUsbHandle);
					_deviceHandle.Close();
					_deviceHandle.Dispose();
					_winUsbHandle.Close();
					_winUsbHandle.Dispose();
				}
				// The close event is raised last, after the handles are released, and on every
				// exit path, including after an error event.
				OnUsBcommunicationClosed?.Invoke();
			}
		}
	}
}
