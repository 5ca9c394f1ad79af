/*
 * Drives the light sensor, light source, spectrometer and other-hardware command sets against a
 * device opened by TcpSession, mostly through each set's synchronous API and in places its
 * asynchronous one. Each test writes a setting, reads it back, and then checks that measurements
 * or later reads change as the setting implies. LightMeasurements gathers thirteen light values in
 * one fixed order, so two snapshots can be compared position by position. The last test pairs
 * command codes with the wrong reply types to show that malformed replies surface as parsing
 * errors, and that a device-side error code reaches the caller unchanged.
 */
using System.Linq;
using System.Threading;
using CommunicationLibrary.Communication.API.GrowLight;
using CommunicationLibrary.Communication.API.LightSensor;
using CommunicationLibrary.Communication.API.Spectrometer;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.PacketLayer.Commands;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer;
using Xunit;

namespace CommunicationLibrary.Tests
{
    public class SensorTests
    {
        /// <summary>Every light measurement of sensor 0, each checked to decode without error.</summary>
        private static float[] LightMeasurements(LightSensor_Sync ls, CommTarget t)
        {
            // Asks for the Y raw channel so that the reply's echoed channel can be checked below.
            var raw = ls.ReadSensorRAWdata(t, new ReadSensorRAWdata_Send { Channel = RawDataChannels_t.Y }, 500);
            var lux = ls.LightSensorIlluminationRead(t, new ReadLightIllumination_Send(), 500);
            var cct = ls.ReadCCT(t, new ReadCCT_Send(), 500);
            var xyz = ls.ReadBig_XYZ(t, new ReadBig_XYZ_Send(), 500);
            var xy = ls.Read_CIE1931_xy(t, new Read_CIE1931_xy_Send(), 500);
            var upvp = ls.Read_CIE1976_up_vp(t, new Read_CIE1976_up_vp_Send(), 500);
            var uv = ls.Read_CIE1976_uv(t, new Read_CIE1976_uv_Send(), 500);
            var duv = ls.Read_CIE1976_DUV(t, new Read_CIE1976_DUV_Send(), 500);
            // Every reply must decode without error before any of its values is used.
            Assert.All(new[] { raw.Error, lux.Error, cct.Error, xyz.Error, xy.Error, upvp.Error, uv.Error, duv.Error },
                e => Assert.Equal(ErrorCode.ERR_OK, e));
            Assert.Equal(RawDataChannels_t.Y, raw.Channel);
            // The comparison is exact, so the illuminance read and the Y of the XYZ read must give
            // the identical float.
            Assert.Equal(xyz.Y, lux.Illumination);
            // Index 2 of this array is the CCT, which J22 compares with its asynchronous read.
            return new[] { raw.Value, lux.Illumination, cct.CCT, xyz.X, xyz.Y, xyz.Z, xy.x, xy.y, upvp.up, upvp.vp, uv.u, uv.v, duv.DUV };
        }

        [Fact]
        public void J22_LightSensorSettingsReadBackAndMeasurementsFollowThem()
        {
            using (var s = new TcpSession("--version", "3"))
            {
                var ls = new LightSensorAPI().LightSensor;
                var t = s.Main;
                // The device reports two light sensors.
                Assert.Equal(2, ls.Sync.ReadSensorCount(t, 500).SensorCount);
                var before = LightMeasurements(ls.Sync, t);

                // A multiplier of 200 must be read back as written, and the reported bounds must
                // be ordered with the minimum below the maximum.
                Assert.Equal(ErrorCode.ERR_OK, ls.Sync.LightSensorWriteIntegrationTimeMul(t, new IntegrationTimeMul_Write_Send { IntegrationTimeMul = 200 }, 500).Error);
                var time = ls.Sync.LightSensorReadIntegrationTimeMul(t, new IntegrationTimeMul_Read_Send(), 500);
                Assert.Equal(200, time.IntegrationTimeMul);
                Assert.True(time.MinIntegrationTime_us > 0 && time.MaxIntegrationTime_us > time.MinIntegrationTime_us);

                // Gain and LED 1 each read back the value just written; the LED reply also echoes
                // the index that was asked for.
                Assert.Equal(ErrorCode.ERR_OK, ls.Sync.SensorGain_Write(t, new SensorGain_Write_Send { SensorGain = SensorGain_t.Gain_3p7x }, 500).Error);
                Assert.Equal(SensorGain_t.Gain_3p7x, ls.Sync.SensorGain_Read(t, new SensorGain_Read_Send(), 500).SensorGain);

                Assert.Equal(ErrorCode.ERR_OK, ls.Sync.LEDwrite(t, new LED_Write_Send { LEDindex = 1, LEDstate = LEDstate_t.on }, 500).Error);
                var led = ls.Sync.LEDread(t, new LED_Read_Send { LEDindex = 1 }, 500);
                Assert.Equal(1, led.LEDindex);
                Assert.Equal(LEDstate_t.on, led.LEDstate);

                var after = LightMeasurements(ls.Sync, t);
                // Zip pairs the two snapshots by position, and each of the thirteen values must
                // differ after the integration time, gain and LED changes.
                Assert.All(before.Zip(after, (b, a) => new[] { b, a }), p => Assert.NotEqual(p[0], p[1]));

                var done = new ManualResetEventSlim();
                ReadCCT_Receive asyncCct = null;
                // The asynchronous read hands its reply to the callback on another thread; the
                // wait caps it at 2 s.
                ls.Async.ReadCCT(t, new ReadCCT_Send(), 500, (target, r) => { asyncCct = r; done.Set(); });
                Assert.True(done.Wait(2000));
                Assert.Equal(ErrorCode.ERR_OK, asyncCct.Error);
                // No setting changed since the last synchronous snapshot, so the asynchronous CCT
                // must match it exactly.
                Assert.Equal(after[2], asyncCct.CCT);
            }
        }

        [Fact]
        public void J23_LightSourceModeAndOutputsReadBackUntilReloaded()
        {
            using (var s = new TcpSession("--version", "2"))
            {
                var src = new GrowLightAPI().LightSource.Sync;
                var t = s.Main;
                var light = new LightModeRead_Send { LightIndex = 1 };
                // Light 1 starts in automatic mode; the manual mode written next must hold until
                // the reload below.
                Assert.Equal(LightMode.automatical, src.LightModeRead(t, light, 500).Mode);
                Assert.Equal(ErrorCode.ERR_OK, src.LightModeWrite(t, new LightModeWrite_Send { LightIndex = 1, Mode = LightMode.manual }, 500).Error);
                Assert.Equal(LightMode.manual, src.LightModeRead(t, light, 500).Mode);

                var write = new LightOutputWrite_DAC_PWM_Send { LightIndex = 1 };
                // Only one channel entry is written; the read-back below finds 1234 as its PWM and
                // 4321 as its DAC on output 2.
                write.Channel.Add(new LightOutputChannel(2, 1234, 4321));
                Assert.Equal(ErrorCode.ERR_OK, src.LightOutputWrite_DAC_PWM(t, write, 500).Error);
                var outputs = src.LightOutputRead_DAC_PWM(t, new LightOutputRead_DAC_PWM_Send { LightIndex = 1 }, 500);
                Assert.Equal(ErrorCode.ERR_OK, outputs.Error);
                // The read lists all three outputs of light 1 in index order, not only the one
                // written, so Channel[2] is output 2.
                Assert.Equal(new[] { 0, 1, 2 }, outputs.Channel.Select(c => (int)c.OutputIndex));
                Assert.Equal(1234, outputs.Channel[2].PWM);
                Assert.Equal(4321, outputs.Channel[2].DAC);

                var reload = new LightSettingsReload_Send { ID = ID_reload.ReloadLightFlashConfigToRAM };
                // Reloading the flash configuration into RAM discards the runtime changes: the
                // mode returns to automatic and output 2 no longer holds PWM 1234.
                Assert.Equal(ErrorCode.ERR_OK, src.LightSettingsReload(t, reload, 500).Error);
                Assert.Equal(LightMode.automatical, src.LightModeRead(t, light, 500).Mode);
                Assert.NotEqual(1234, src.LightOutputRead_DAC_PWM(t, new LightOutputRead_DAC_PWM_Send { LightIndex = 1 }, 500).Channel[2].PWM);
            }
        }

        [Fact]
        public void J24_SpectrometerSettingsReadBackAndTheSpectrumFollowsThem()
        {
            using (var s = new TcpSession("--version", "1"))
            {
                var sp = new SpectrometerAPI().Spectrometer.Sync;
                var t = s.Main;
                var count = sp.SpectralSensorCount_Read(t, 500);
                Assert.Equal(ErrorCode.ERR_OK, count.Error);
                // One spectral sensor, whose raw reading has 64 values.
                Assert.Equal(1, count.SensorCount);
                var before = sp.SpectralSensorRawData_Read(t, new SpectralSensorRawData_Read_Send(), 500);
                Assert.Equal(ErrorCode.ERR_OK, before.Error);
                Assert.Equal(64, before.RawData.Count);

                // 20000 µs must read back exactly and lie inside the reported range, and the
                // reported step must be positive.
                Assert.Equal(ErrorCode.ERR_OK, sp.IntegrationTime_Write(t, new IntegrationTime_Write_Send { IntegrationTime_us = 20000 }, 500).Error);
                var time = sp.IntegrationTime_Read(t, new IntegrationTime_Read_Send(), 500);
                Assert.Equal(20000u, time.IntegrationTime_us);
                Assert.True(time.MinIntegrationTime_us <= 20000 && time.MaxIntegrationTime_us >= 20000 && time.IntegrationTimeStep_us > 0);

                // Both smoothing values come back as written and must not exceed the maxima the
                // device reports.
                Assert.Equal(ErrorCode.ERR_OK, sp.Smooth_Write(t, new Smooth_Write_Send { MeasurementSmooth = 3, PixelSmooth = 2 }, 500).Error);
                var smooth = sp.Smooth_Read(t, new Smooth_Read_Send(), 500);
                Assert.Equal(new[] { 3, 2 }, new int[] { smooth.MeasurementSmooth, smooth.PixelSmooth });
                Assert.True(smooth.MaxMeasurementSmooth >= 3 && smooth.MaxPixelSmooth >= 2);

                // Toggling true, false, true checks both directions of the change and leaves the
                // gain on for the final spectrum.
                foreach (var gain in new[] { true, false, true })
                {
                    Assert.Equal(ErrorCode.ERR_OK, sp.SpectralSensorGain_Write(t, new SpectralSensorGain_Write_Send { Gain = gain }, 500).Error);
                    Assert.Equal(gain, sp.SpectralSensorGain_Read(t, new SpectralSensorGain_Read_Send(), 500).Gain);
                }

                Assert.Equal(ErrorCode.ERR_OK, sp.SpectralSensorOffset_Write(t, new SpectralSensorOffset_Write_Send { Offset = 250 }, 500).Error);
                Assert.Equal(250, sp.SpectralSensorOffset_Read(t, new SpectralSensorOffset_Read_Send(), 500).Offset);

                var after = sp.SpectralSensorRawData_Read(t, new SpectralSensorRawData_Read_Send(), 500);
                Assert.Equal(ErrorCode.ERR_OK, after.Error);
                // After these writes, both the smallest and the largest raw value must rise above
                // those of the first spectrum.
                Assert.True(after.RawData.Min() > before.RawData.Min() && after.RawData.Max() > before.RawData.Max());
            }
        }

        [Fact]
        public void J25_OtherHardwareCountsReadingsClockAndVolume()
        {
            // Runs with TcpSession's default arguments.
            using (var s = new TcpSession())
            {
                var hw = new SpectrometerAPI().OtherHW.Sync;
                var t = s.Main;
                var battery = hw.BatteryState_Read(t, 500);
                Assert.Equal(ErrorCode.ERR_OK, battery.Error);
                Assert.InRange(battery.BatteryCapacity, 1, 100);
                Assert.True(battery.BatteryVoltage > 3);

                // Each of the temperature and voltage counts is 2, so sensor index 1 used below is
                // valid for both.
                Assert.Equal(2, hw.TemperatureSensorCount_Read(t, 500).SensorCount);
                Assert.Equal(1, hw.CurrentSensorCount_Read(t, 500).SensorCount);
                Assert.Equal(2, hw.VoltageSensorCount_Read(t, 500).SensorCount);
                var temperature = hw.Temperature_Read(t, new Temperature_Read_Send { SensorIndex = 1 }, 500);
                Assert.Equal(1, temperature.SensorIndex);
                Assert.InRange(temperature.Temperature_C, 0, 100);
                var voltage = hw.Voltage_Read(t, new Voltage_Read_Send { SensorIndex = 1 }, 500);
                Assert.Equal(ErrorCode.ERR_OK, voltage.Error);
                Assert.True(voltage.Voltage_V > 0 && voltage.VoltageInDigits > 0);
                // The first current reading is kept as a baseline for the volume check below.
                float current = hw.Current_Read(t, new Current_Read_Send(), 500).Current_mA;
                Assert.True(current > 0);

                Assert.Equal(ErrorCode.ERR_OK, hw.SoundVolume_Write(t, new SoundVolume_Write_Send { Volume = 90 }, 500).Error);
                Assert.Equal(90, hw.SoundVolume_Read(t, 500).Volume);
                // Raising the volume to 90 must raise the current drawn above that baseline.
                Assert.True(hw.Current_Read(t, new Current_Read_Send(), 500).Current_mA > current);

                Assert.Equal(ErrorCode.ERR_OK, hw.RTC_Write(t, new RTC_Write_Send { TimeInSeconds = 1000000 }, 500).Error);
                // The clock keeps running after the write, so up to two seconds may pass before
                // the read.
                Assert.InRange(hw.RTC_Read(t, 500).TimeInSeconds, 1000000u, 1000002u);
            }
        }

        [Fact]
        public void ShortRepliesAndMissingCountEchoesAreParsingErrorsAndDeviceErrorsReachTheCaller()
        {
            using (var s = new TcpSession())
            {
                // The illuminance reply (index and one float) read with the XYZ layout (index and three floats).
                var xyz = new CommandGeneric_Sync<ReadBig_XYZ_Send, ReadBig_XYZ_Receive>((uint)CommandCodes.LightSensor.ReadIllumination);
                // CommandGeneric_Sync is built straight from a command code, so any code can be
                // paired with any reply type, bypassing the matched API methods.
                Assert.Equal(ErrorCode.ErrParsingError, xyz.SendSync(s.Main, new ReadBig_XYZ_Send(), 500).Error);

                // A current reading where a count must echo FE.
                var count = new CommandGeneric_Sync<Current_Read_Send, CurrentSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.Current_Read);
                Assert.Equal(ErrorCode.ErrParsingError, count.SendSync(s.Main, new Current_Read_Send(), 500).Error);

                // A device error (unknown sensor) is the result the caller sees.
                var sp = new SpectrometerAPI().Spectrometer.Sync;
                // The result carries the device's own code, not a timeout or a parsing error.
                Assert.Equal(ErrorCode.ERR_CMD_INVALID_PARAMETER, sp.Smooth_Read(s.Main, new Smooth_Read_Send { SensorIndex = 7 }, 500).Error);
            }
        }
    }
}
