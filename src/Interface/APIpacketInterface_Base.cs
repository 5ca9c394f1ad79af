/*
 * Bridges three raw packet versions (Packet_v1, v2, v3) and a version-neutral API_packet plus
 * CommTarget view for the one device currently connected. Incoming packets pass through
 * TranslateToAPIpacket, which records the version it saw as the device's ProtocolType. Outgoing
 * API packets pass through CreatePacketBitstreamToSend, which uses that ProtocolType to build the
 * matching packet and its byte stream. GetDeviceDescriptorAndSetProtocolType sets the connected
 * device, starting it at protocol 1, and clears it again on any failure; until a device is set,
 * sending returns ErrNotAvailable and translation yields nulls. BaseGetTargets lists the
 * addressable targets and asks v3 devices for their sub-targets.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Devices;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SysCMD_Targets;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;
using CommunicationLibrary.Communication.PacketLayer.Packet;
using CommunicationLibrary.Communication.PacketLayer.PacketStream;

namespace CommunicationLibrary.Communication.Interface
{
    public abstract class APIpacketInterface_Base<DeviceType> where  DeviceType : DeviceBase
    {
        #region ActuallyConnectedDevice
        private object _ActuallyConnectedDeviceLockObject = new object();
        DeviceType _ActuallyConnectedDevice = null;
        /// <summary>
        /// Every read and write takes _ActuallyConnectedDeviceLockObject, so one thread can swap or
        /// clear the device while others read it. Methods below copy it to a local when they need
        /// one consistent value across several steps.
        /// </summary>
        protected DeviceType ActuallyConnectedDevice
        {
            get
            {
                lock (_ActuallyConnectedDeviceLockObject)
                {
                    return _ActuallyConnectedDevice;
                }
            }
            set
            {
                lock (_ActuallyConnectedDeviceLockObject)
                {
                    _ActuallyConnectedDevice = value;
                }
            }
        }
        #endregion ActuallyConnectedDevice

        #region PacketID

        private object _PacketIDLock = new object();
        private ushort _PacketID = 0;
        /// <summary>
        /// Returns the current value and then increments it, so the first call yields 0, then 1,
        /// and so on. The lock keeps concurrent callers from getting the same ID. Past 65535 the
        /// ushort wraps back to 0 in the default unchecked context.
        /// </summary>
        public ushort GetPacketID()
        {
            lock (_PacketIDLock)
            {
                return _PacketID++;
            }
        }

        #endregion PacketID

        /// <summary>
        /// Raised when the descriptor read is refused with ERR_CMD_ACCESS_DENIED. A handler
        /// returning ERR_OK triggers exactly one retry. With several handlers attached, only the
        /// last handler's return value counts, as with any multicast delegate.
        /// </summary>
        protected event DlgOnOpeningAccessDenied OnOpeningAccessDenied;
        
        /// <summary>
        /// Convert packet reseived from lower level to API packet
        /// </summary>
        /// <param name="packet">original packet received from lower layer in comunicaiton sctack</param>
        /// <param name="iface">interface from which packed was received</param>
        /// <param name="target">target from which packet was sent</param>
        /// <param name="OutPacket">translated packet ot API packet</param>
        protected void TranslateToAPIpacket(Object packet, ICommInterface iface, out CommTarget target, out API_packet OutPacket)
        {
            // Any exception, such as a null packet or no connected device, lands in the catch
            // below with both outputs null. Callers must therefore test for null rather than
            // catch.
            try
            {
                // The comparison is on the exact runtime type, so a subclass of a packet type
                // falls through to the final else. Each branch overwrites the device's
                // ProtocolType with the version seen, and that value later selects the outgoing
                // format.
                if (packet.GetType() == typeof(Packet_v1))
                {
                    ActuallyConnectedDevice.ProtocolType = 1;

                    Packet_v1 p1 = packet as Packet_v1;
                    API_packet _packet = new API_packet();
                    _packet.Command = p1.Command;
                    _packet.DataIdentificator = p1.DataIdentificator;
                    _packet.ErrorCode = p1.ErrorCode;
                    _packet.Data = p1.Data;

                    CommTarget _target = new CommTarget();
                    _target.commInterface = iface;
                    _target.Device = ActuallyConnectedDevice;
                    _target.TargetNumber = 0; //Packet v1 is for offline use only
                    // The v1 target state comes from the stored descriptor: protocol identifier
                    // "BootCMD" means bootloader, any other identifier means app, and no
                    // descriptor yet means unknown.
                    if (ActuallyConnectedDevice.DeviceDescriptor != null)
                    {
                        if (ActuallyConnectedDevice.DeviceDescriptor.CommunicationProtocolIdentificator == "BootCMD")
                        {
                            _target.TargetState = TargetState_t.bootloader;
                        }
                        else
                        {
                            _target.TargetState = TargetState_t.app;
                        }
                    }
                    else
                    {
                        _target.TargetState = TargetState_t.unknown;
                    }
                    _target.TargetType = TargetType_t.main;

                    // In app state, v1 command codes whose low seven bits are 0x10 or more are
                    // moved into the 0x01xx range. For example, 0x25 becomes 0x125, while 0x05 and
                    // 0x85 (0x85 & 0x7F = 0x05) stay as they are. CreatePacketBitstreamToSend
                    // undoes this shift when sending.
                    if (_target.TargetState == TargetState_t.app && (_packet.Command & 0x7F) >= 0x10)
                    {
                        _packet.Command += 0x0100;
                    }

                    target = _target;
                    OutPacket = _packet;

                }
                else if (packet.GetType() == typeof(Packet_v2))
                {
                    ActuallyConnectedDevice.ProtocolType = 2;

                    Packet_v2 p2 = packet as Packet_v2;
                    API_packet _packet = new API_packet();
                    _packet.Command = p2.Command;
                    _packet.DataIdentificator = p2.DataIdentificator;
                    _packet.ErrorCode = p2.ErrorCode;
                    _packet.Data = p2.Data;

                    CommTarget _target = new CommTarget();
                    _target.commInterface = iface;
                    _target.Device = ActuallyConnectedDevice;
                    _target.TargetNumber = 0; //Packet v2 is for online use only
                    _target.TargetState = TargetState_t.unknown;
                    _target.TargetType = TargetType_t.main;

                    target = _target;
                    OutPacket = _packet;

                }
                else if (packet.GetType() == typeof(Packet_v3))
                {
                    ActuallyConnectedDevice.ProtocolType = 3;

                    Packet_v3 p3 = packet as Packet_v3;
                    API_packet _packet = new API_packet();
                    _packet.Command = p3.Command;
                    _packet.DataIdentificator = p3.DataIdentificator;
                    _packet.ErrorCode = p3.ErrorCode;
                    _packet.Data = p3.Data;

                    CommTarget _target = new CommTarget();
                    _target.commInterface = iface;
                    _target.Device = ActuallyConnectedDevice;
                    // Only v3 carries a target address inside the packet, so the target number is
                    // copied from it instead of being fixed at 0.
                    _target.TargetNumber = p3.Target;
                    _target.TargetState = TargetState_t.unknown;      //could not be translated - depends on target type
                    _target.TargetType = TargetType_t.unknown;              //could not be translated - depends on command

                    target = _target;
                    OutPacket = _packet;
                }
                else
                {
                    // An unrecognised packet type gives null outputs without touching
                    // ProtocolType.
                    target = null;
                    OutPacket = null;
                }
            }
            catch
            {
                target = null;
                OutPacket = null;
            }
        }

        /// <summary>
        /// Generates packet bit stream(buffer) and signs it according to information in target
        /// </summary>
        /// <param name="outData">outputed bitstream byte array</param>
        /// <param name="target">target</param>
        /// <param name="packet">Api base packet</param>
        /// <returns>error code</returns>
        protected ErrorCode CreatePacketBitstreamToSend(out byte[] outData, CommTarget target, API_packet packet, bool codePacket)
        {
            // outData stays an empty array on every error return, so callers never receive null.
            outData = new byte[] { };
            DeviceType _device = ActuallyConnectedDevice;

            // The device is read once into _device so a concurrent clear cannot change it midway.
            // With no connected device, nothing can be encoded.
            if (_device == null)
            {
                return ErrorCode.ErrNotAvailable;
            }

            // The target must belong to this very interface instance and to the device now
            // connected; a stale target from an earlier connection fails Equals and gets
            // ErrInvalidParameter.
            if (target.commInterface == this && target.Device.Equals(_device))
            {
                PacketByteStreamCreator packetStreamCreator = new PacketByteStreamCreator();
                switch (_device.ProtocolType)
                {
                    case 1:
                        {
                            Packet_v1 p1 = new Packet_v1();
                            // This reverses the app-state shift applied in TranslateToAPIpacket.
                            // For example, 0x125 >> 8 is 1, so the command is cut to its low byte
                            // 0x25 before it goes into the one-byte v1 field.
                            if (target.TargetState == TargetState_t.app && packet.Command >> 8 == 0x01)
                            {
                                packet.Command = (byte)(packet.Command);
                            }
                            // Anything still above one byte cannot travel as v1. For example,
                            // 0x0200 is not stripped because 0x0200 >> 8 is 2, so it returns
                            // ErrNotSupported with outData empty.
                            if (packet.Command > 255)
                            {
                                return ErrorCode.ErrNotSupported;
                            }
                            p1.Command = (byte)packet.Command;
                            p1.DataIdentificator = packet.DataIdentificator;
                            // Outgoing packets always carry error code 0; the API packet's
                            // ErrorCode is not copied.
                            p1.ErrorCode = 0;
                            p1.Data = packet.Data;

                            // codePacket chooses between PacketByteStreamCreator's coded form and
                            // its plain form; the same choice appears in each protocol branch.
                            if (codePacket)
                            {
                                outData = packetStreamCreator.CreateCodedPacket(p1);
                            }
                            else
                            {
                                outData = packetStreamCreator.CreatePacket(p1);
                            }
                        }
                        break;

                    case 2:
                        {
                            Packet_v2 p2 = new Packet_v2();
                            p2.Command = packet.Command;
                            p2.DataIdentificator = packet.DataIdentificator;
                            p2.ErrorCode = 0;
                            p2.Data = packet.Data;

                            if (codePacket)
                            {
                                outData = packetStreamCreator.CreateCodedPacket(p2);
                            }
                            else
                            {
                                outData = packetStreamCreator.CreatePacket(p2);
                            }
                        }
                        break;

                    case 3:
                        {
                            Packet_v3 p3 = new Packet_v3();
                            // v3 is the only format that addresses a sub-target, so TargetNumber
                            // from BaseGetTargets or TranslateToAPIpacket is written into the
                            // packet.
                            p3.Target = target.TargetNumber;
                            p3.Command = packet.Command;
                            p3.DataIdentificator = packet.DataIdentificator;
                            p3.ErrorCode = 0;
                            p3.Data = packet.Data;

                            if (codePacket)
                            {
                                outData = packetStreamCreator.CreateCodedPacket(p3);
                            }
                            else
                            {
                                outData = packetStreamCreator.CreatePacket(p3);
                            }
                        }
                        break;

                    // A ProtocolType outside 1 to 3 cannot be encoded.
                    default:
                        return ErrorCode.ErrInternalFailed;
                }

                return ErrorCode.ERR_OK;


            }
            else
            {
                return ErrorCode.ErrInvalidParameter;
            }

        }

        /// <summary>
        /// Read Device descriptor of connected device and according to content initialize device's protocol type and store device descriptor
        /// </summary>
        /// <param name="iface">Inteface which asks for device descriptor</param>
        /// <param name="device">device to be asked</param>
        /// <returns></returns>
        protected ErrorCode GetDeviceDescriptorAndSetProtocolType(ICommInterface iface, DeviceType device)
        {
            device.ProtocolType = 1;  // Each v1 protocol device must understand Device Descriptor command send_v2 mode
            // CreatePacketBitstreamToSend refuses to send while no device is set and chooses the
            // format from ProtocolType. The device is therefore published here, set to v1, before
            // the descriptor request goes out.
            ActuallyConnectedDevice = device;

            // The same 500 timeout applies to the first request and to the retry after an
            // access-denied handler.
            int timeout = 500;

            CommTarget target = new CommTarget();
            target.commInterface = iface;
            target.Device = device;
            target.TargetNumber = 0; //Packet v1 is for offline use only
            target.TargetState = TargetState_t.unknown;
            target.TargetType = TargetType_t.main;

            CommandGeneric_Sync<DeviceDescriptor_Send, DeviceDescriptor_Receive> descriptorCmd = new CommandGeneric_Sync<DeviceDescriptor_Send, DeviceDescriptor_Receive>((uint)CommandCodes.SystemIndependent.ReadDeviceDescriptor);
            DeviceDescriptor_Receive descriptorResult = descriptorCmd.SendSync(target, new DeviceDescriptor_Send(), timeout);
            // On success, a fresh CompanyDeviceDescriptor replaces any earlier one. Its protocol
            // identifier later decides bootloader or app state for v1 and v2 targets.
            if (descriptorResult.Error == ErrorCode.ERR_OK)
            {
                device.DeviceDescriptor = new CompanyDeviceDescriptor();
                device.DeviceDescriptor.DeviceDescriptorVersion = descriptorResult.DeviceDescriptorVersion;
                device.DeviceDescriptor.CompanyName = descriptorResult.CompanyName;
                device.DeviceDescriptor.ProductName = descriptorResult.ProductName;
                device.DeviceDescriptor.ProductIDNumber = descriptorResult.ProductIDNumber;
                device.DeviceDescriptor.HWversionNumber = descriptorResult.HWversionNumber;
                device.DeviceDescriptor.FWversionNumber = descriptorResult.FWversionNumber;
                device.DeviceDescriptor.CommunicationProtocolIdentificator = descriptorResult.CommunicationProtocolIdentificator;
                device.DeviceDescriptor.CommandSetRevision = descriptorResult.CommandSetRevision;
                device.DeviceDescriptor.DateOfManufacture = descriptorResult.DateOfManufacture;
                device.DeviceDescriptor.HWtype = descriptorResult.HWtype;
                device.DeviceDescriptor.HWsubtype = descriptorResult.HWsubtype;
                device.DeviceDescriptor.DateOfFWCompilation = descriptorResult.DateOfFWCompilation;
                device.DeviceDescriptor.SerialNumber = descriptorResult.SerialNumber;
                device.DeviceDescriptor.FWtype = descriptorResult.FWtype;
            }
            else if (descriptorResult.Error == ErrorCode.ERR_CMD_ACCESS_DENIED)
            {
                try
                {
                    // With no handler attached, access denied is final: the device is cleared and
                    // the denial returned.
                    if (OnOpeningAccessDenied == null)
                    {
                        this.ActuallyConnectedDevice = null;
                        return ErrorCode.ERR_CMD_ACCESS_DENIED;
                    }

                    // The handler receives the same v1 target used for the request. Only an ERR_OK
                    // answer leads to the single retry below; its failure returns the retry's own
                    // error.
                    if (OnOpeningAccessDenied(target) == ErrorCode.ERR_OK)
                    {
                        CommandGeneric_Sync<DeviceDescriptor_Send, DeviceDescriptor_Receive> retryDescriptorCmd = new CommandGeneric_Sync<DeviceDescriptor_Send, DeviceDescriptor_Receive>((uint)CommandCodes.SystemIndependent.ReadDeviceDescriptor);
                        descriptorResult = retryDescriptorCmd.SendSync(target, new DeviceDescriptor_Send(), timeout);
                        if (descriptorResult.Error == ErrorCode.ERR_OK)
                        {
                            device.DeviceDescriptor = new CompanyDeviceDescriptor();
                            device.DeviceDescriptor.DeviceDescriptorVersion = descriptorResult.DeviceDescriptorVersion;
                            device.DeviceDescriptor.CompanyName = descriptorResult.CompanyName;
                            device.DeviceDescriptor.ProductName = descriptorResult.ProductName;
                            device.DeviceDescriptor.ProductIDNumber = descriptorResult.ProductIDNumber;
                            device.DeviceDescriptor.HWversionNumber = descriptorResult.HWversionNumber;
                            device.DeviceDescriptor.FWversionNumber = descriptorResult.FWversionNumber;
                            device.DeviceDescriptor.CommunicationProtocolIdentificator = descriptorResult.CommunicationProtocolIdentificator;
                            device.DeviceDescriptor.CommandSetRevision = descriptorResult.CommandSetRevision;
                            device.DeviceDescriptor.DateOfManufacture = descriptorResult.DateOfManufacture;
                            device.DeviceDescriptor.HWtype = descriptorResult.HWtype;
                            device.DeviceDescriptor.HWsubtype = descriptorResult.HWsubtype;
                            device.DeviceDescriptor.DateOfFWCompilation = descriptorResult.DateOfFWCompilation;
                            device.DeviceDescriptor.SerialNumber = descriptorResult.SerialNumber;
                            device.DeviceDescriptor.FWtype = descriptorResult.FWtype;
                        }
                        else
                        {
                            this.ActuallyConnectedDevice = null;
                            return descriptorResult.Error;
                        }
                    }
                    else
                    {
                        // The handler's own return code is discarded; the caller gets the original
                        // ERR_CMD_ACCESS_DENIED from the first request.
                        this.ActuallyConnectedDevice = null;
                        return descriptorResult.Error;
                    }
                }
                catch
                {
                    // An exception from the handler or the retry is reported as ErrInternalFailed,
                    // and the device is cleared as on every other failure path.
                    this.ActuallyConnectedDevice = null;
                    return ErrorCode.ErrInternalFailed;
                }

            }
            else
            {
                // Any other error from the first request, such as a timeout, is passed through
                // after the device is cleared. On success the device stays set.
                this.ActuallyConnectedDevice = null;
                return descriptorResult.Error;
            }

            return ErrorCode.ERR_OK;
        }

        /// <summary>
        /// Builds the target list for the current device, and only the device's ProtocolType
        /// decides which branch runs. No device, or a ProtocolType outside 1 to 3, gives an empty
        /// list rather than null.
        /// </summary>
        protected List<CommTarget> BaseGetTargets(ICommInterface iface)
        {
            List<CommTarget> targets = new List<CommTarget>();

            if (ActuallyConnectedDevice != null)
            {
                switch (ActuallyConnectedDevice.ProtocolType)
                {
                    case 1:

                        CommTarget target_v1 = new CommTarget();
                        target_v1.commInterface = iface;
                        target_v1.Device = ActuallyConnectedDevice;
                        target_v1.TargetNumber = 0; //Packet v1 is for offline use only
                        if (target_v1.Device.DeviceDescriptor != null)
                        {
                            // Uses the same "BootCMD" rule as TranslateToAPIpacket, so a listed v1
                            // target and a translated v1 packet agree on state.
                            if (target_v1.Device.DeviceDescriptor.CommunicationProtocolIdentificator == "BootCMD")
                            {
                                target_v1.TargetState = TargetState_t.bootloader;
                            }
                            else
                            {
                                target_v1.TargetState = TargetState_t.app;
                            }
                        }
                        else
                        {
                            target_v1.TargetState = TargetState_t.unknown;
                        }
                        target_v1.TargetType = TargetType_t.main;

                        targets.Add(target_v1);

                        break;

                    case 2:

                        CommTarget target_v2 = new CommTarget();
                        target_v2.commInterface = iface;
                        target_v2.Device = ActuallyConnectedDevice;
                        target_v2.TargetNumber = 0; //Packet v2 is for online use only
                        // Unlike TranslateToAPIpacket, which always leaves v2 state unknown, the
                        // listing derives the v2 state from the descriptor in the same way as v1.
                        if (target_v2.Device.DeviceDescriptor != null)
                        {
                            if (target_v2.Device.DeviceDescriptor.CommunicationProtocolIdentificator == "BootCMD")
                            {
                                target_v2.TargetState = TargetState_t.bootloader;
                            }
                            else
                            {
                                target_v2.TargetState = TargetState_t.app;
                            }
                        }
                        else
                        {
                            target_v2.TargetState = TargetState_t.unknown;
                        }
                        target_v2.TargetType = TargetType_t.main;

                        targets.Add(target_v2);

                        break;

                    case 3:

                        // The main target, at address 0, is added first so it heads the list. It
                        // stays there even if the GetTargets request below fails.
                        CommTarget target_v3main = new CommTarget();
                        target_v3main.commInterface = iface;
                        target_v3main.Device = ActuallyConnectedDevice;
                        target_v3main.TargetNumber = 0; //Main target always has address 0
                        target_v3main.TargetState = TargetState_t.unknown;
                        target_v3main.TargetType = TargetType_t.main;

                        targets.Add(target_v3main);


                        //Request number of targets
                        int timeout = 500;
                        CommandGeneric_Sync<GetTargets_Send, GetTargets_Receive> getTargetsCmd = new CommandGeneric_Sync<GetTargets_Send, GetTargets_Receive>((uint)CommandCodes.SysCMDtargets.GetTargets);
                        // The GetTargets request goes to the main target itself.
                        GetTargets_Receive getTargetResult = getTargetsCmd.SendSync(target_v3main, new GetTargets_Send(), timeout);
                        // On failure, the list holds only the main target with state and type
                        // still unknown.
                        if (getTargetResult.Error == ErrorCode.ERR_OK)
                        {
                            foreach (TargetData targetData in getTargetResult.Target)
                            {
                                // An entry for index 0 describes the main target. CommTarget is a
                                // reference type, so updating target_v3main here changes the
                                // object already in the list. Other entries are appended in the
                                // order the device reports them.
                                if (targetData.TargetIndex != 0)
                                {
                                    CommTarget _target = new CommTarget();
                                    _target.commInterface = iface;
                                    _target.Device = ActuallyConnectedDevice;
                                    _target.TargetNumber = targetData.TargetIndex;
                                    // The raw state and type values are cast straight to the enums
                                    // without range checks.
                                    _target.TargetState = (TargetState_t)targetData.TargetState;
                                    _target.TargetType = (TargetType_t)targetData.TargetType;

                                    targets.Add(_target);
                                }
                                else
                                {
                                    target_v3main.TargetState = (TargetState_t)targetData.TargetState;
                                    target_v3main.TargetType = (TargetType_t)targetData.TargetType;
                                }
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            return targets;
        }
    }
}
