/*
 * Enums for LED on/off, four gain steps as bytes 0 to 3, and six raw data channel indexes.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public enum LEDstate_t
    {
        off = 0,
        on = 1
    }

    public enum SensorGain_t : byte
    {
        Gain_1x = 0,
        Gain_3p7x = 1,
        Gain_16x = 2,
        Gain_64x = 3,
    }

    public enum RawDataChannels_t : byte
    {
        X = 0,
        Y = 1,
        Z = 2,
        NIR = 3,
        DARK = 4,
        CLEAR = 5,
    }
}
