using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace CommunicationLibrary.Communication.Interface.USB.LowLevel.WinUSB
{
	/// <summary>
	/// Bulk IN and OUT pipe identifiers of the opened WinUSB interface; zero means not found.
	/// </summary>
	public class DeviceInfo
	{
		public byte BulkInPipe;
		public byte BulkOutPipe;
	}

	/// <summary>
	/// This class provide coms for opening a device and bulk transfers via the Win32 API "kernel32.dll" and "winusb.dll".
	/// </summary>
	public sealed class WinUsbCommunications
	{
		private const uint GenericRead = 0x80000000;
		private const uint GenericWrite = 0x40000000;
		private const uint FileShareRead = 0x1;
		private const uint FileShareWrite = 0x2;
		private const uint OpenExisting = 3;
		private const uint FileAttributeNormal = 0x80;
		private const uint FileFlagOverlapped = 0x40000000;
		private const uint PipeTransferTimeout = 0x03;
		private const int UsbdPipeTypeBulk = 2;

		/// <summary>
		/// WinUSB interface handle, released with WinUsb_Free.
		/// </summary>
		public sealed class SafeWinUsbHandle : SafeHandleZeroOrMinusOneIsInvalid
		{
			public SafeWinUsbHandle() : base(true)
			{
			}

			protected override bool ReleaseHandle()
			{
				return WinUsb_Free(handle);
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct UsbInterfaceDescriptor
		{
			internal byte BLength;
			internal byte BDescriptorType;
			internal byte BInterfaceNumber;
			internal byte BAlternateSetting;
			internal byte BNumEndpoints;
			internal byte BInterfaceClass;
			internal byte BInterfaceSubClass;
			internal byte BInterfaceProtocol;
			internal byte IInterface;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct WinUsbPipeInformation
		{
			internal int PipeType;
			internal byte PipeId;
			internal ushort MaximumPacketSize;
			internal byte Interval;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_Initialize(SafeFileHandle deviceHandle, out SafeWinUsbHandle interfaceHandle);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_Free(IntPtr interfaceHandle);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_QueryInterfaceSettings(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, out UsbInterfaceDescriptor usbAltInterfaceDescriptor);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_QueryPipe(SafeWinUsbHandle interfaceHandle, byte alternateInterfaceNumber, byte pipeIndex, out WinUsbPipeInformation pipeInformation);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_SetPipePolicy(SafeWinUsbHandle interfaceHandle, byte pipeId, uint policyType, uint valueLength, ref uint value);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_WritePipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, uint bufferLength, ref uint lengthTransferred, IntPtr overlapped);

		[DllImport("winusb.dll", SetLastError = true)]
		private static extern bool WinUsb_ReadPipe(SafeWinUsbHandle interfaceHandle, byte pipeId, byte[] buffer, uint bufferLength, ref uint lengthTransferred, IntPtr overlapped);

		/// <summary>
		/// Opens the device path for shared overlapped read and write; the result is invalid on failure.
		/// </summary>
		internal SafeFileHandle GetDeviceHandle(string devicePathName)
		{
			return CreateFile(devicePathName, GenericRead | GenericWrite, FileShareRead | FileShareWrite, IntPtr.Zero, OpenExisting, FileAttributeNormal | FileFlagOverlapped, IntPtr.Zero);
		}

		/// <summary>
		/// Initializes WinUSB on the opened file, finds the bulk IN and OUT pipes of the first interface setting
		/// and sets the transfer time-out on both.
		/// </summary>
		internal bool InitializeDevice(SafeFileHandle deviceHandle, ref SafeWinUsbHandle winUsbHandle, ref DeviceInfo deviceInfo, uint pipeTimeout)
		{
			try
			{
				if (!WinUsb_Initialize(deviceHandle, out winUsbHandle))
				{
					return false;
				}
				if (!WinUsb_QueryInterfaceSettings(winUsbHandle, 0, out UsbInterfaceDescriptor interfaceDescriptor))
				{
					return false;
				}
				for (byte i = 0; i < interfaceDescriptor.BNumEndpoints; i++)
				{
					if (!WinUsb_QueryPipe(winUsbHandle, 0, i, out WinUsbPipeInformation pipeInfo) || pipeInfo.PipeType != UsbdPipeTypeBulk)
					{
						continue;
					}
					if ((pipeInfo.PipeId & 0x80) == 0x80)
					{
						deviceInfo.BulkInPipe = pipeInfo.PipeId;
					}
					else
					{
						deviceInfo.BulkOutPipe = pipeInfo.PipeId;
					}
				}
				uint timeout = pipeTimeout;
				return WinUsb_SetPipePolicy(winUsbHandle, deviceInfo.BulkInPipe, PipeTransferTimeout, sizeof(uint), ref timeout)
					&& WinUsb_SetPipePolicy(winUsbHandle, deviceInfo.BulkOutPipe, PipeTransferTimeout, sizeof(uint), ref timeout);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Writes bytesToWrite bytes of the buffer to the bulk OUT pipe; success only when all were written.
		/// </summary>
		internal void SendDataViaBulkTransfer(SafeWinUsbHandle winUsbHandle, DeviceInfo deviceInfo, uint bytesToWrite, byte[] dataBuffer, ref uint bytesWritten, out bool success)
		{
			success = WinUsb_WritePipe(winUsbHandle, deviceInfo.BulkOutPipe, dataBuffer, bytesToWrite, ref bytesWritten, IntPtr.Zero) && bytesWritten == bytesToWrite;
		}

		/// <summary>
		/// Reads up to bytesToRead bytes from the bulk IN pipe into the buffer.
		/// </summary>
		internal void ReceiveDataViaBulkTransfer(SafeWinUsbHandle winUsbHandle, DeviceInfo deviceInfo, uint bytesToRead, ref byte[] dataBuffer, ref uint bytesRead, out bool success)
		{
			success = WinUsb_ReadPipe(winUsbHandle, deviceInfo.BulkInPipe, dataBuffer, bytesToRead, ref bytesRead, IntPtr.Zero);
		}

		/// <summary>
		/// Frees the WinUSB handle and closes the file handle; handles already closed are left as they are.
		/// </summary>
		internal void CloseDeviceHandle(SafeFileHandle deviceHandle, SafeWinUsbHandle winUsbHandle)
		{
			if (winUsbHandle != null && !winUsbHandle.IsInvalid && !winUsbHandle.IsClosed)
			{
				winUsbHandle.Close();
			}
			if (deviceHandle != null && !deviceHandle.IsInvalid && !deviceHandle.IsClosed)
			{
				deviceHandle.Close();
			}
		}
	}
}
