/*
 * Declares three callbacks that each receive a list of Eth_DeviceInfoBase entries, plus a ushort
 * firmware state with Bootloader at zero.
 */
using System.Collections.Generic;
using CommunicationLibrary.Communication.MultiDeviceControl;

namespace CommunicationLibrary.Communication.Interface.Ethernet.UDP.LowLevel
{
    public delegate void DlgOnNewDeviceDetected(List<Eth_DeviceInfoBase> devicesInfo);

    public delegate void DlgOnDeviceStateChanged(List<Eth_DeviceInfoBase> devicesInfo);

    public delegate void DlgOnDeviceRemoved(List<Eth_DeviceInfoBase> devicesInfo);
    public enum FWstate_t : ushort
    {
        Bootloader = 0x0000, //Bootloader
        App = 0x0001, //App
    }
}
