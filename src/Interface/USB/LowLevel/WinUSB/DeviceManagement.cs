using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CommunicationLibrary.Communication.Interface.USB.LowLevel.WinUSB
{
	/// <summary>
	/// This class provide coms for device detection and manipulation with HID device via the Win32 API functions "setupapi.dll"
	/// </summary>
	internal sealed class DeviceManagement
	{
		/// <summary>
		/// The method detecting all devices which are supports specific GUID and match the supplied VID and PID. 
		/// </summary>
		/// <param name="myGuid">Global Universal Identifier supplied by User of this class.</param>
		/// <param name="usbVid"></param>
		/// <param name="usbPid"></param>
		/// <returns>Array of found device paths.</returns>
		internal string[] FindDevicesFromGuid(Guid myGuid, ushort usbVid, ushort usbPid)
		{
			var requiredSize = 0;
			var deviceInfoSet = IntPtr.Zero;

			var deviceInterfaceData = new NativeMethods.SpDeviceInterfaceData();

			var allocatedMemory = IntPtr.Zero;

			var deviceFound = false;
			var noDevices = false;

			var deviceList = new List<string>();
			try
			{
				// Create a device information set.
				deviceInfoSet = NativeMethods.SetupDiGetClassDevs(ref myGuid, IntPtr.Zero, IntPtr.Zero, NativeMethods.DigcfDeviceinterface | NativeMethods.DigcfPresent);

				var memberIndex = 0;

				// CbSize must hold the managed size of the structure, or the enumeration call
				// fails.
				deviceInterfaceData.CbSize = Marshal.SizeOf(deviceInterfaceData);

				// Indexes are visited from 0 upward, and enumeration stops at the first index
				// SetupDiEnumDeviceInterfaces rejects.
				do
				{
					// Begin with 0 and enumerate through the device information set.
					if (!NativeMethods.SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref myGuid, memberIndex, ref deviceInterfaceData))
					{
						// A false return means there are no more devices.
						noDevices = true;
					}
					else
					{
						// Find out required buffer size, so pass nullptr as DeviceInterfaceDetailData.
						// RequiredSize should == DeviceInterfaceDetailDataSize.
						NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);

						// Free memory allocated for the previous device.
						if (allocatedMemory != IntPtr.Zero)
						{
							// Only one detail buffer is kept: the previous device's buffer is
							// freed here and the last one in finally.
							Marshal.FreeHGlobal(allocatedMemory);
							allocatedMemory = IntPtr.Zero;
						}

						// Allocate memory for the hDevInfo structure.
						allocatedMemory = Marshal.AllocHGlobal(requiredSize);

						// Cast memory as a pointer to structure SP_DEVICE_INTERFACE_DETAIL_DATA.
						Marshal.WriteInt32(allocatedMemory, (IntPtr.Size == 4) ? 4 + Marshal.SystemDefaultCharSize : 8);

						var structSize = requiredSize;

						// Now store the structure.
						NativeMethods.SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref deviceInterfaceData, allocatedMemory, structSize, ref requiredSize, IntPtr.Zero);

						// The detail buffer starts with a 4-byte cbSize, set above to 8 on 64-bit
						// and 4 plus the char size on 32-bit, and the path follows at offset 4.
						var pDevicePathName  = new IntPtr(allocatedMemory.ToInt64() + 4);

						// Convert the buffer at 4 bytes from beginning of "DevicePath" (since CbSize is an integer = 4 bytes) to a string.
						var devicePath = Marshal.PtrToStringAuto(pDevicePathName);
						// Find VID&PID in string with the path.
						if (devicePath != null)
						{
							// The path is upper-cased, and X4 gives four upper-case hex digits,
							// e.g. VID 0x0ABC becomes "VID_0ABC".
							devicePath = devicePath.ToUpperInvariant();
							var vidInput = "VID_" + usbVid.ToString("X4");
							var pidInput = "PID_" + usbPid.ToString("X4");
							// Both substrings must occur after the first character of the path.
							// Matching paths are appended without de-duplication.
							if (devicePath.IndexOf(vidInput, StringComparison.InvariantCultureIgnoreCase) > 0 && devicePath.IndexOf(pidInput, StringComparison.InvariantCultureIgnoreCase) > 0)
							{
								// Device was found. Set flag.
								deviceFound = true;
								deviceList.Add(devicePath); // Save found device to list.
							}
						}
					}
					memberIndex = memberIndex + 1;
				} while (!noDevices);
				return (deviceFound) ? deviceList.ToArray() : new string[]{};
			}
			catch (Exception){
				// Any exception during enumeration yields an empty array rather than propagating.
				return new string[] {};
			}
			finally
			{
				// Free allocated memory.
				if (allocatedMemory != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(allocatedMemory);
				}
				if (deviceInfoSet != IntPtr.Zero)
				{
					// The device information set is destroyed on every exit path once it was
					// created.
					NativeMethods.SetupDiDestroyDeviceInfoList(deviceInfoSet);
				}
			}
		}

		/// <summary>
		/// CharSet.Auto selects the wide-character SetupAPI entry points, which matches reading the
		/// path with PtrToStringAuto.
		/// </summary>
		internal static class NativeMethods
		{
			internal const int DigcfPresent = 0x2;
			internal const int DigcfDeviceinterface = 0x10;

			[StructLayout(LayoutKind.Sequential)]
			internal struct SpDeviceInterfaceData
			{
				internal int CbSize;
				internal Guid InterfaceClassGuid;
				internal int Flags;
				internal IntPtr Reserved;
			}

			[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
			internal struct SpDeviceInterfaceDetailData
			{
				internal int CbSize;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
				internal string DevicePath;
			}

			[StructLayout(LayoutKind.Sequential)]
			internal struct SpDevinfoData
			{
				internal int CbSize;
				internal Guid ClassGuid;
				internal int DevInst;
				internal int Reserved;
			}

			[DllImport(@"setupapi.dll", SetLastError = true)]
			internal static extern IntPtr SetupDiCreateDeviceInfoList(ref Guid classGuid, IntPtr hwndParent);

			[DllImport(@"setupapi.dll", SetLastError = true)]
			internal static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SpDeviceInterfaceData deviceInterfaceData);

			[DllImport(@"setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
			internal static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

			[DllImport(@"setupapi.dll", SetLastError = true, CharSet = CharSet.Auto)]
			internal static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SpDeviceInterfaceData deviceInterfaceData, IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, IntPtr deviceInfoData);

			[DllImport(@"setupapi.dll", SetLastError = true)]
			internal static extern int SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

		}
	}
}
