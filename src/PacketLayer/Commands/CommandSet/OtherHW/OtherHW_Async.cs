/*
 * Exposes each hardware command in this namespace as a call that returns nothing and delivers its
 * result through the OnReceived delegate. Each method builds a CommandGeneric_AsyncSend typed with
 * the command's send/receive pair and given its code from CommandCodes.OtherHW. It then starts the
 * transfer with SendAsync and hands the returned message to the inherited AddAsyncPacketToPool.
 * Commands whose request has no caller-supplied fields create their own send object. The class
 * keeps no fields; any state lives in the base class.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW
{
    public class OtherHW_Async : Async_API_Base
    {
        /// <summary>
        ///  Send task and wait for data return asynchronously
        /// </summary> 
        public void BatteryState_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<BatteryState_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // The command code selects the device command, and the receive type argument fixes how
            // the reply bytes are decoded. The code and the type pair must match for the reply to
            // be read with the right layout.
            var sender = new CommandGeneric_AsyncSend<BatteryState_Read_Send, BatteryState_Read_Receive>((uint)CommandCodes.OtherHW.BatteryState_Read);

            // timeout and OnReceived are passed through unchanged; this class does no checking of
            // either.
            var msg = sender.SendAsync(commTarget, new BatteryState_Read_Send(), timeout, OnReceived);  

            // The message is registered with the base class's pool, and this method keeps no
            // reference of its own.
            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// The caller's param supplies SensorIndex, which becomes the single request byte.
        /// </summary>
        public void Current_Read(CommTarget commTarget, Current_Read_Send param, int timeout, CommandGeneric_AsyncReceive<Current_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<Current_Read_Send, Current_Read_Receive>((uint)CommandCodes.OtherHW.Current_Read);

            var msg = sender.SendAsync(commTarget, param, timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        public void CurrentSensorCount_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<CurrentSensorCount_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // No parameter is taken because the send object always carries its fixed index. The
            // reply is flagged ErrParsingError unless it echoes that index.
            var sender = new CommandGeneric_AsyncSend<CurrentSensorCount_Read_Send, CurrentSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.CurrentSensorCount_Read);

            var msg = sender.SendAsync(commTarget, new CurrentSensorCount_Read_Send(), timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// Sends an empty payload, and the reply is decoded as a 32-bit TimeInSeconds from offset
        /// 0.
        /// </summary>
        public void RTC_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<RTC_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<RTC_Read_Send, RTC_Read_Receive>((uint)CommandCodes.OtherHW.RTC_Read);

            var msg = sender.SendAsync(commTarget, new RTC_Read_Send(), timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// param.TimeInSeconds is serialized with PutVariable.PutUint32, and the reply is reported
        /// as ERR_OK without being read.
        /// </summary>
        public void RTC_Write(CommTarget commTarget, RTC_Write_Send param, int timeout, CommandGeneric_AsyncReceive<RTC_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<RTC_Write_Send, RTC_Write_Receive>((uint)CommandCodes.OtherHW.RTC_Write);

            var msg = sender.SendAsync(commTarget, param, timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// Sends an empty payload, and the first reply byte becomes Volume.
        /// </summary>
        public void SoundVolume_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<SoundVolume_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<SoundVolume_Read_Send, SoundVolume_Read_Receive>((uint)CommandCodes.OtherHW.SoundVolume_Read);

            var msg = sender.SendAsync(commTarget, new SoundVolume_Read_Send(), timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// Volume is sent as one byte, and the write reply is never inspected.
        /// </summary>
        public void SoundVolume_Write(CommTarget commTarget, SoundVolume_Write_Send param, int timeout, CommandGeneric_AsyncReceive<SoundVolume_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<SoundVolume_Write_Send, SoundVolume_Write_Receive>((uint)CommandCodes.OtherHW.SoundVolume_Write);

            var msg = sender.SendAsync(commTarget, param, timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// The echoed SensorIndex is stored as received and is not compared with param.SensorIndex.
        /// </summary>
        public void Temperature_Read(CommTarget commTarget, Temperature_Read_Send param, int timeout, CommandGeneric_AsyncReceive<Temperature_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<Temperature_Read_Send, Temperature_Read_Receive>((uint)CommandCodes.OtherHW.Temperature_Read);

            var msg = sender.SendAsync(commTarget, param, timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        public void TemperatureSensorCount_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<TemperatureSensorCount_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // Works like the current-sensor count: the fixed index 254 is sent and must come back
            // for ERR_OK.
            var sender = new CommandGeneric_AsyncSend<TemperatureSensorCount_Read_Send, TemperatureSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.TemperatureSensorCount_Read);

            var msg = sender.SendAsync(commTarget, new TemperatureSensorCount_Read_Send(), timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        /// <summary>
        /// The reply carries the echoed index, a float voltage and a 16-bit raw reading.
        /// </summary>
        public void Voltage_Read(CommTarget commTarget, Voltage_Read_Send param, int timeout, CommandGeneric_AsyncReceive<Voltage_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            var sender = new CommandGeneric_AsyncSend<Voltage_Read_Send, Voltage_Read_Receive>((uint)CommandCodes.OtherHW.Voltage_Read);

            var msg = sender.SendAsync(commTarget, param, timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
 
        public void VoltageSensorCount_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<VoltageSensorCount_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // The fixed index 254 is sent here too, and a differing echo sets ErrParsingError.
            var sender = new CommandGeneric_AsyncSend<VoltageSensorCount_Read_Send, VoltageSensorCount_Read_Receive>((uint)CommandCodes.OtherHW.VoltageSensorCount_Read);

            var msg = sender.SendAsync(commTarget, new VoltageSensorCount_Read_Send(), timeout, OnReceived);  

            this.AddAsyncPacketToPool(msg);
        }
     }
}
