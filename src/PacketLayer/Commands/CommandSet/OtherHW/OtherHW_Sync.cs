/*
 * Offers the same commands as direct calls. Each method creates a CommandGeneric_Sync for its
 * command code and send/receive pair and returns whatever SendSync yields for the given target,
 * payload and timeout. The class holds no state and builds a new sender on every call, so calls
 * share nothing at this level. The receive types record parsing failures in Error rather than
 * throwing, so callers need to check Error on the returned object.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class OtherHW_Sync
    {
        /// <summary>
        /// Send task and wait for data synchronously
        /// </summary> 
        public BatteryState_Read_Receive BatteryState_Read(CommTarget commTarget, int timeout)
        {

            // Requests without caller-supplied fields get a fresh send object, so this payload is
            // empty.
            var sender = new CommandGeneric_Sync<BatteryState_Read_Send, BatteryState_Read_Receive>((uint)CommandCodes.OtherHW.BatteryState_Read);

            return sender.SendSync(commTarget, new BatteryState_Read_Send(), timeout);
        }

        public Current_Read_Receive Current_Read(CommTarget commTarget, Current_Read_Send param, int timeout)
        {

            var sender = new CommandGeneric_Sync<Current_Read_Send, Current_Read_Receive>((uint)CommandCodes.OtherHW.Current_Read);

            // param is sent as given, and its SensorIndex becomes the single request byte.
            return sender.SendSync(commTarget, param, timeout);
        }
        public CurrentSensorCount_Read_Receive CurrentSensorCount_Read(CommTarget commTarget, int timeout)
        {

            var sender = new CommandGeneric_Sync<CurrentSensorCount_Read_Send, CurrentSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.CurrentSensorCount_Read);

            // The send object's fixed index 254 is compared with the reply's first byte when the
            // reply is decoded.
            return sender.SendSync(commTarget, new CurrentSensorCount_Read_Send(), timeout);
        }
        public RTC_Read_Receive RTC_Read(CommTarget commTarget, int timeout)
        {

            var sender = new CommandGeneric_Sync<RTC_Read_Send, RTC_Read_Receive>((uint)CommandCodes.OtherHW.RTC_Read);

            // The returned TimeInSeconds is only meaningful when Error is ERR_OK; a short reply
            // leaves it unchanged.
            return sender.SendSync(commTarget, new RTC_Read_Send(), timeout);
        }

        public RTC_Write_Receive RTC_Write(CommTarget commTarget, RTC_Write_Send param, int timeout)
        {

            var sender = new CommandGeneric_Sync<RTC_Write_Send, RTC_Write_Receive>((uint)CommandCodes.OtherHW.RTC_Write);

            // The returned object reports ERR_OK whenever it is decoded, because its DecodePacket
            // ignores the payload.
            return sender.SendSync(commTarget, param, timeout);
        }

        public SoundVolume_Read_Receive SoundVolume_Read(CommTarget commTarget, int timeout)
        {

            var sender = new CommandGeneric_Sync<SoundVolume_Read_Send, SoundVolume_Read_Receive>((uint)CommandCodes.OtherHW.SoundVolume_Read);

            // Volume is taken from the first reply byte, and an empty reply gives ErrParsingError.
            return sender.SendSync(commTarget, new SoundVolume_Read_Send(), timeout);
        }

        public SoundVolume_Write_Receive SoundVolume_Write(CommTarget commTarget, SoundVolume_Write_Send param, int timeout)
        {

            var sender = new CommandGeneric_Sync<SoundVolume_Write_Send, SoundVolume_Write_Receive>((uint)CommandCodes.OtherHW.SoundVolume_Write);

            // As with the RTC write, the reply payload is not examined.
            return sender.SendSync(commTarget, param, timeout);
        }

        public Temperature_Read_Receive Temperature_Read(CommTarget commTarget, Temperature_Read_Send param, int timeout)
        {

            var sender = new CommandGeneric_Sync<Temperature_Read_Send, Temperature_Read_Receive>((uint)CommandCodes.OtherHW.Temperature_Read);

            // The reply's echoed index is stored but not checked against param.SensorIndex.
            return sender.SendSync(commTarget, param, timeout);
        }
        public TemperatureSensorCount_Read_Receive TemperatureSensorCount_Read(CommTarget commTarget, int timeout)
        {

            var sender = new CommandGeneric_Sync<TemperatureSensorCount_Read_Send, TemperatureSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.TemperatureSensorCount_Read);

            // A reply whose first byte is not 254 comes back with ErrParsingError, even though
            // SensorCount is filled.
            return sender.SendSync(commTarget, new TemperatureSensorCount_Read_Send(), timeout);
        }

        public Voltage_Read_Receive Voltage_Read(CommTarget commTarget, Voltage_Read_Send param, int timeout)
        {

            var sender = new CommandGeneric_Sync<Voltage_Read_Send, Voltage_Read_Receive>((uint)CommandCodes.OtherHW.Voltage_Read);

            // On a short reply, the fields read before the failure keep their new values while
            // Error shows ErrParsingError.
            return sender.SendSync(commTarget, param, timeout);
        }
        public VoltageSensorCount_Read_Receive VoltageSensorCount_Read(CommTarget commTarget, int timeout)
        {

            var sender = new CommandGeneric_Sync<VoltageSensorCount_Read_Send, VoltageSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.VoltageSensorCount_Read);

            // Same fixed-index check as the other count reads.
            return sender.SendSync(commTarget, new VoltageSensorCount_Read_Send(), timeout);
        }
    }
}
