/*
 * Nested enums give each device operation a 32-bit command code, grouped by function. Callers cast
 * a member to uint and pass it to a command generator, as UID_Async and UID_Sync do with the UID
 * group. In every read/write pair here, the read code is the write code plus 0x80 in the low byte.
 * For example, UID_flash_write is 0x21 and UID_flash_read is 0xA1, and FSIO WriteFile is 0x112 and
 * ReadFile is 0x192.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands
{
    public class CommandCodes
    {
        public enum SystemIndependent : uint
        {
            WriteDeviceDescriptor = 0x00000001,
            ReadDeviceDescriptor = 0x00000081,
            ResetPowerOFF = 0x00000002,
            CommandSetUnlock = 0x00000003,
            CommandSetLock = 0x00000004,

            HW_GUID_read = 0x00000085,
        }

        public enum RawMemory : uint
        {
            ReadMemoryAreas = 0x00000090,

            ReadMCUflash = 0x00000091,
            WriteMCUflash = 0x00000011,
            EraseMCUflash = 0x00000012,

            ReadFPGAflash = 0x00000095,
            WriteFPGAflash = 0x00000015,
            EraseFPGAflash = 0x00000016,

            AppRun = 0x00000013,
            AppConfirm = 0x00000014,

            /// <summary>
            /// FPGAstate is the read form of FPGAstartStop: 0x17 plus 0x80 gives 0x97.
            /// </summary>
            FPGAstartStop = 0x00000017,
            FPGAstate = 0x00000097,

            ReadExternalSlowFlash = 0x00000098,
            WriteExternalSlowFlash = 0x00000018,
            EraseExternalSlowFlash = 0x00000019
        }

        public enum UID : uint
        {
            HW_UID_read = 0x000000A0,

            UID_flash_read = 0x000000A1,
            UID_flash_write = 0x00000021,
        }

        public enum SysCMDtargets : uint
        {
            GetTargets = 0x000002A1,
        }

        /// <summary>
        /// ReadDriveList, ReadFileList and ReadFile sit at 0x190 to 0x192, carrying the 0x80 bit.
        /// The codes that change the file system sit at 0x112 to 0x11F, without it.
        /// </summary>
        public enum FSIO : uint
        {
            ReadDriveList = 0x00000190,
            ReadFileList = 0x00000191,
            WriteFile = 0x00000112,
            ReadFile = 0x00000192,
            CreateFile = 0x00000113,
            DeleteFile = 0x00000114,
            FormatDrive = 0x0000011F,
        }

        public enum Spectrometer : uint
        {
            /// <summary>
            /// SpectralSensorRead and SpectralSensorCountRead have equal values. Once cast to uint
            /// they send the same command, and an enum lookup by value cannot tell them apart.
            /// </summary>
            SpectralSensorRead = 0x000001A0,
            SpectralSensorCountRead = 0x000001A0,

            IntegrationTimeRead = 0x000001A1,
            IntegrationTimeWrite = 0x00000121,

            SmoothRead = 0x000001A2,
            SmoothWrite = 0x00000122,

            SpectralSensorGainRead = 0x000001A3,
            SpectralSensorGainWrite = 0x00000123,

            SpectralSensorOffsetRead = 0x000001A4,
            SpectralSensorOffsetWrite = 0x00000124,
        }

        public enum LightSensor : uint
        {
            ReadSensorCount = 0x00000290,

            IntegrationTimeMul_Write = 0x00000211,
            IntegrationTimeMul_Read = 0x00000291,

            SensorGain_Write = 0x00000212,
            SensorGain_Read = 0x00000292,

            LEDstate_Write = 0x00000213,
            LEDstate_Read = 0x00000293,

            ReadRawSensorData = 0x00000294,

            ReadIllumination = 0x00000295,
            ReadCCT = 0x00000296,
            ReadBig_XYZ = 0x00000297,
            Read_CIE1931_xy = 0x00000298,
            Read_CIE1976_up_vp = 0x00000299,
            Read_CIE1976_uv = 0x0000029A,
            Read_CIE1976_DUV = 0x0000029B,
        }

        public enum OtherHW : uint
        {
            /// <summary>
            /// Three pairs below share one value each: Current_Read and CurrentSensorCount_Read at
            /// 0x1C4, Temperature_Read and TemperatureSensorCount_Read at 0x1C1, and Voltage_Read
            /// and VoltageSensorCount_Read at 0x1C5. The device receives the same code for either
            /// name.
            /// </summary>
            BatteryState_Read = 0x000001C0,

            Current_Read = 0x000001C4,
            CurrentSensorCount_Read = 0x000001C4,

            RTC_Read = 0x000001C2,
            RTC_Write = 0x00000142,

            SoundVolume_Read = 0x000001C3,
            SoundVolume_Write = 0x00000143,

            Temperature_Read = 0x000001C1,
            TemperatureSensorCount_Read = 0x000001C1,

            Voltage_Read = 0x000001C5,
            VoltageSensorCount_Read = 0x000001C5,
        }

        /// <summary>
        /// AppConnect (0x170) and DestroyAppConnection (0x173) lack the 0x80 bit, while the status
        /// and event codes from 0x1F0 to 0x1F4 carry it.
        /// </summary>
        public enum SystemInfoAndEvents : uint
        {
            AppConnect = 0x00000170,
            AppConnectionStatus = 0x000001F0,

            ButtonEvent = 0x000001F1,
            PowerOffEvent = 0x000001F2,

            DestroyAppConnection = 0x00000173,

            NotificationEvent = 0x000001F4,
        }

        public enum ObjectTransfer : uint
        {
            CsharpBinaryObjectTransfer = 0x00000230,
            JsonObjectTransfer = 0x00000231,
        }

        public enum LightSource : uint
        {
            WriteLightSourceOutput_DAC_PWM = 0x00000201,
            ReadLightSourceOutput_DAC_PWM = 0x00000281,

            WriteLightMode = 0x00000202,
            ReadLightMode = 0x00000282,

            ReloadSettings = 0x00000283,
        }
    }
}
