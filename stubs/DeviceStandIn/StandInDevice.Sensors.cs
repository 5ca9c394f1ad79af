// Stand-in for the device's sensor and output hardware: light sensor, light source, spectrometer and other
// hardware (battery, temperature, current, voltage, clock, sound volume). Settings the host writes are kept and
// read back; measurements are computed from fixed base values and those settings. An unknown sensor, LED, light
// or channel index throws in its handler, which the device answers with err 4 (invalid parameter).
using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationLibrary.Communication.Utils.Variables;

namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        // Light sensor: 2 sensors with 2 LEDs each; integration time = multiplier x 2780 us, multiplier 1..1024.
        private const uint LightStep_us = 2780;
        private readonly ushort[] _lightMul = { 100, 100 };
        private readonly byte[] _lightGain = new byte[2];
        private readonly bool[,] _lightLed = new bool[2, 2];
        private static readonly double[] LightGainFactor = { 1, 3.7, 16, 64 };
        // Counts per ms at gain 1x on channels X, Y, Z, NIR, DARK, CLEAR: the room's light and one lit LED's.
        private static readonly double[] RoomLight = { 9.5, 10.0, 7.2, 3.1, 0.2, 24.0 };
        private static readonly double[] LedLight = { 3.0, 4.0, 9.0, 0.5, 0.0, 14.0 };
        private const double LuxPerCount = 0.05;

        // Light source: 2 lights with 3 channels each; writes change RAM, reload (ID 0) copies the flash config back.
        private class LightSource
        {
            public byte Mode = 1;
            public ushort[] Pwm = { 500, 500, 500 };
            public ushort[] Dac = { 1000, 1000, 1000 };
        }
        private readonly LightSource[] _lights = { new LightSource(), new LightSource() };

        // Spectrometer: 1 sensor of 64 pixels.
        private class Spectral
        {
            public uint Time_us = 10000;
            public byte MeasurementSmooth = 1;
            public byte PixelSmooth;
            public bool Gain;
            public ushort Offset = 100;
        }
        private readonly Spectral[] _spectral = { new Spectral() };
        private const uint SpectralMin_us = 100, SpectralMax_us = 10000000, SpectralStep_us = 100;
        private const byte MaxMeasurementSmooth = 100, MaxPixelSmooth = 10;

        // Other hardware: the speaker draws current with the volume; rails sag and sensors warm with the current.
        private static readonly double[] TemperatureBase_C = { 24.5, 31.0 };
        private static readonly double[] Rail_V = { 5.0, 3.3 };
        private byte _volume = 50;
        private uint _clock;
        private DateTime _clockSetAt = DateTime.UtcNow;

        private double LightRaw(byte sensor, int channel)
        {
            double perMs = RoomLight[channel];
            for (int led = 0; led < 2; led++)
            {
                perMs += _lightLed[sensor, led] ? LedLight[channel] : 0;
            }
            return Math.Min(65535, Math.Round(perMs * _lightMul[sensor] * LightStep_us / 1000.0 * LightGainFactor[_lightGain[sensor]]));
        }

        /// <summary>CIE 1931 X, Y, Z (lux) of a light sensor; Y is the illuminance.</summary>
        private double[] LightXYZ(byte sensor)
        {
            return new[] { 0, 1, 2 }.Select(ch => LightRaw(sensor, ch) * LuxPerCount).ToArray();
        }

        private static Reply Floats(byte index, params double[] values)
        {
            var data = new List<byte> { index };
            foreach (var value in values)
            {
                PutVariable.PutFloat(ref data, (float)value);
            }
            return Reply.Ok(data);
        }

        /// <summary>Index 0xFE asks for the count: reply FE n; any other index gets a reading.</summary>
        private static Reply CountOrReading(Request request, int count, Func<byte, Reply> reading)
        {
            return request.Data[0] == 0xFE ? Reply.Ok(new byte[] { 0xFE, (byte)count }) : reading(request.Data[0]);
        }

        [Command(0x290)]
        private Reply LightSensorCount(Request request)
        {
            return Reply.Ok(new[] { (byte)_lightMul.Length });
        }

        [Command(0x291)]
        private Reply LightIntegrationRead(Request request)
        {
            byte i = request.Data[0];
            var data = new List<byte> { i };
            PutVariable.PutUint16(ref data, _lightMul[i]);
            PutVariable.PutUint32(ref data, LightStep_us);
            PutVariable.PutUint32(ref data, LightStep_us * 1024);
            PutVariable.PutUint32(ref data, LightStep_us);
            return Reply.Ok(data);
        }

        [Command(0x211)]
        private Reply LightIntegrationWrite(Request request)
        {
            ushort mul = GetVariable.GetUint16(request.Data, 1);
            if (mul < 1 || mul > 1024)
            {
                return Reply.Err(4);
            }
            _lightMul[request.Data[0]] = mul;
            return Reply.Ok();
        }

        [Command(0x292)]
        private Reply LightGainRead(Request request)
        {
            return Reply.Ok(new[] { request.Data[0], _lightGain[request.Data[0]] });
        }

        [Command(0x212)]
        private Reply LightGainWrite(Request request)
        {
            if (request.Data[1] >= LightGainFactor.Length)
            {
                return Reply.Err(4);
            }
            _lightGain[request.Data[0]] = request.Data[1];
            return Reply.Ok();
        }

        [Command(0x293)]
        private Reply LedRead(Request request)
        {
            byte state = (byte)(_lightLed[request.Data[0], request.Data[1]] ? 1 : 0);
            return Reply.Ok(new[] { request.Data[0], request.Data[1], state });
        }

        [Command(0x213)]
        private Reply LedWrite(Request request)
        {
            _lightLed[request.Data[0], request.Data[1]] = request.Data[2] != 0;
            return Reply.Ok();
        }

        [Command(0x294)]
        private Reply LightRawRead(Request request)
        {
            var data = new List<byte> { request.Data[0], request.Data[1] };
            PutVariable.PutUint16(ref data, (ushort)LightRaw(request.Data[0], request.Data[1]));
            return Reply.Ok(data);
        }

        /// <summary>The colour readings, each the index and floats: 0x295 illuminance (Y), 0x296 CCT (McCamy's
        /// formula), 0x297 X Y Z, 0x298 x y, 0x299 u' v', 0x29A u v (CIE 1960), 0x29B Duv (distance from the Planckian
        /// locus in u v, Ohno's polynomial).</summary>
        [Command(0x295), Command(0x296), Command(0x297), Command(0x298), Command(0x299), Command(0x29A), Command(0x29B)]
        private Reply ColourRead(Request request)
        {
            byte i = request.Data[0];
            var xyz = LightXYZ(i);
            double sum = xyz.Sum(), d = xyz[0] + 15 * xyz[1] + 3 * xyz[2];
            double x = xyz[0] / sum, y = xyz[1] / sum, u = 4 * xyz[0] / d, vp = 9 * xyz[1] / d, v = vp * 2 / 3;
            double n = (x - 0.3320) / (0.1858 - y);
            double l = Math.Sqrt(Math.Pow(u - 0.292, 2) + Math.Pow(v - 0.24, 2));
            double a = Math.Acos((u - 0.292) / l);
            double[] k = { -0.471106, 1.925865, -2.4243787, 1.5317403, -0.5179722, 0.0893944, -0.00616793 };
            switch (request.Code)
            {
                case 0x295: return Floats(i, xyz[1]);
                case 0x296: return Floats(i, 449 * n * n * n + 3525 * n * n + 6823.3 * n + 5520.33);
                case 0x297: return Floats(i, xyz);
                case 0x298: return Floats(i, x, y);
                case 0x299: return Floats(i, u, vp);
                case 0x29A: return Floats(i, u, v);
                default: return Floats(i, l - k.Select((c, p) => c * Math.Pow(a, p)).Sum());
            }
        }

        [Command(0x282)]
        private Reply LightModeRead(Request request)
        {
            return Reply.Ok(new[] { request.Data[0], _lights[request.Data[0]].Mode });
        }

        [Command(0x202)]
        private Reply LightModeWrite(Request request)
        {
            if (request.Data[1] > 1)
            {
                return Reply.Err(4);
            }
            _lights[request.Data[0]].Mode = request.Data[1];
            return Reply.Ok();
        }

        [Command(0x281)]
        private Reply LightOutputRead(Request request)
        {
            var light = _lights[request.Data[0]];
            var data = new List<byte> { request.Data[0] };
            for (byte ch = 0; ch < light.Pwm.Length; ch++)
            {
                data.Add(ch);
                PutVariable.PutUint16(ref data, light.Pwm[ch]);
                PutVariable.PutUint16(ref data, light.Dac[ch]);
            }
            return Reply.Ok(data);
        }

        [Command(0x201)]
        private Reply LightOutputWrite(Request request)
        {
            var light = _lights[request.Data[0]];
            for (int i = 1; i + 5 <= request.Data.Count; i += 5)
            {
                light.Pwm[request.Data[i]] = GetVariable.GetUint16(request.Data, i + 1);
                light.Dac[request.Data[i]] = GetVariable.GetUint16(request.Data, i + 3);
            }
            return Reply.Ok();
        }

        [Command(0x283)]
        private Reply LightSettingsReload(Request request)
        {
            if (GetVariable.GetUint32(request.Data, 0) != 0)
            {
                return Reply.Err(4);
            }
            for (int i = 0; i < _lights.Length; i++)
            {
                _lights[i] = new LightSource();
            }
            return Reply.Ok();
        }

        /// <summary>0x1A0: FE = sensor count, else one spectrum: offset + a peak around pixel 32 in proportion to
        /// integration time and gain (4x when on), averaged over +-PixelSmooth pixels.</summary>
        [Command(0x1A0)]
        private Reply SpectrumRead(Request request)
        {
            return CountOrReading(request, _spectral.Length, i =>
            {
                var s = _spectral[i];
                var signal = Enumerable.Range(0, 64)
                    .Select(p => (20 + 800 * Math.Exp(-Math.Pow((p - 32) / 10.0, 2))) * s.Time_us / 1000 * (s.Gain ? 4 : 1))
                    .ToArray();
                var data = new List<byte> { i, 0 };
                for (int p = 0; p < signal.Length; p++)
                {
                    double smooth = Enumerable.Range(p - s.PixelSmooth, 2 * s.PixelSmooth + 1)
                        .Where(q => q >= 0 && q < signal.Length).Average(q => signal[q]);
                    PutVariable.PutUint16(ref data, (ushort)Math.Min(65535, s.Offset + Math.Round(smooth)));
                }
                return Reply.Ok(data);
            });
        }

        [Command(0x1A1)]
        private Reply SpectralIntegrationRead(Request request)
        {
            var data = new List<byte> { request.Data[0] };
            foreach (var value in new[] { _spectral[request.Data[0]].Time_us, SpectralMin_us, SpectralMax_us, SpectralStep_us })
            {
                PutVariable.PutUint32(ref data, value);
            }
            return Reply.Ok(data);
        }

        [Command(0x121)]
        private Reply SpectralIntegrationWrite(Request request)
        {
            uint time = GetVariable.GetUint32(request.Data, 1);
            if (time < SpectralMin_us || time > SpectralMax_us || time % SpectralStep_us != 0)
            {
                return Reply.Err(4);
            }
            _spectral[request.Data[0]].Time_us = time;
            return Reply.Ok(new[] { request.Data[0] });
        }

        [Command(0x1A2)]
        private Reply SmoothRead(Request request)
        {
            var s = _spectral[request.Data[0]];
            return Reply.Ok(new[] { request.Data[0], s.MeasurementSmooth, s.PixelSmooth, MaxMeasurementSmooth, MaxPixelSmooth });
        }

        [Command(0x122)]
        private Reply SmoothWrite(Request request)
        {
            if (request.Data[1] > MaxMeasurementSmooth || request.Data[2] > MaxPixelSmooth)
            {
                return Reply.Err(4);
            }
            _spectral[request.Data[0]].MeasurementSmooth = request.Data[1];
            _spectral[request.Data[0]].PixelSmooth = request.Data[2];
            return Reply.Ok(new[] { request.Data[0] });
        }

        [Command(0x1A3)]
        private Reply SpectralGainRead(Request request)
        {
            return Reply.Ok(new[] { request.Data[0], (byte)(_spectral[request.Data[0]].Gain ? 1 : 0) });
        }

        [Command(0x123)]
        private Reply SpectralGainWrite(Request request)
        {
            _spectral[request.Data[0]].Gain = request.Data[1] != 0;
            return Reply.Ok(new[] { request.Data[0] });
        }

        [Command(0x1A4)]
        private Reply SpectralOffsetRead(Request request)
        {
            var data = new List<byte> { request.Data[0] };
            PutVariable.PutUint16(ref data, _spectral[request.Data[0]].Offset);
            return Reply.Ok(data);
        }

        [Command(0x124)]
        private Reply SpectralOffsetWrite(Request request)
        {
            _spectral[request.Data[0]].Offset = GetVariable.GetUint16(request.Data, 1);
            return Reply.Ok(new[] { request.Data[0] });
        }

        private double Current_A => (120 + 1.5 * _volume) / 1000;

        /// <summary>0x1C0: a Li-ion cell's voltage under the present current and its charge (3.3 V empty, 4.2 V full).</summary>
        [Command(0x1C0)]
        private Reply BatteryRead(Request request)
        {
            double volts = 3.95 - Current_A * 0.15;
            var data = new List<byte> { (byte)Math.Round((volts - 3.3) / 0.9 * 100) };
            PutVariable.PutFloat(ref data, (float)volts);
            return Reply.Ok(data);
        }

        [Command(0x1C1)]
        private Reply TemperatureRead(Request request)
        {
            return CountOrReading(request, TemperatureBase_C.Length, i => Floats(i, TemperatureBase_C[i] + Current_A * 5));
        }

        [Command(0x1C4)]
        private Reply CurrentRead(Request request)
        {
            return CountOrReading(request, 1, i => i == 0 ? Floats(i, Current_A * 1000) : Reply.Err(4));
        }

        /// <summary>0x1C5: a rail's voltage and its 12-bit reading through a 1:2 divider on a 3.3 V reference.</summary>
        [Command(0x1C5)]
        private Reply VoltageRead(Request request)
        {
            return CountOrReading(request, Rail_V.Length, i =>
            {
                double volts = Rail_V[i] - Current_A * 0.1;
                var data = new List<byte> { i };
                PutVariable.PutFloat(ref data, (float)volts);
                PutVariable.PutUint16(ref data, (ushort)Math.Round(volts / 6.6 * 4095));
                return Reply.Ok(data);
            });
        }

        /// <summary>0x1C2: the clock runs on from the seconds last written.</summary>
        [Command(0x1C2)]
        private Reply ClockRead(Request request)
        {
            var data = new List<byte>();
            PutVariable.PutUint32(ref data, _clock + (uint)(DateTime.UtcNow - _clockSetAt).TotalSeconds);
            return Reply.Ok(data);
        }

        [Command(0x142)]
        private Reply ClockWrite(Request request)
        {
            _clock = GetVariable.GetUint32(request.Data, 0);
            _clockSetAt = DateTime.UtcNow;
            return Reply.Ok();
        }

        [Command(0x1C3)]
        private Reply VolumeRead(Request request)
        {
            return Reply.Ok(new[] { _volume });
        }

        [Command(0x143)]
        private Reply VolumeWrite(Request request)
        {
            _volume = request.Data[0];
            return Reply.Ok();
        }
    }
}
