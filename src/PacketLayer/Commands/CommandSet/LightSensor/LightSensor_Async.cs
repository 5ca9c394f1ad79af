/*
 * Exposes each light sensor command as a call that returns nothing and hands the reply to the
 * OnReceived delegate. Every method takes the same three steps. It builds a
 * CommandGeneric_AsyncSend typed with a request class, a reply class and a command code. It then
 * calls SendAsync with the target, request, timeout and callback, and passes the pending reply to
 * AddAsyncPacketToPool, inherited from Async_API_Base. A new sender is built for each call and
 * dropped on return, so calls share no sender state. The reply type picks which DecodePacket
 * parses the bytes, so the type pair and the command code must match.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class LightSensor_Async : Async_API_Base
    {
        public LightSensor_Async() { }
        /// <summary>
        /// This overload pairs the IntegrationTimeMul_Read request and reply types with the
        /// IntegrationTimeMul_Read command code; the payload that goes out is only the sensor
        /// index byte.
        /// </summary>
        public void LightSensorWriteIntegrationTimeMul(CommTarget commTarget, IntegrationTimeMul_Read_Send param, int timeout, CommandGeneric_AsyncReceive<IntegrationTimeMul_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // The overload is chosen only by the compile-time type of param. Passing
            // IntegrationTimeMul_Read_Send lands here and sends the IntegrationTimeMul_Read code.
            CommandGeneric_AsyncSend<IntegrationTimeMul_Read_Send, IntegrationTimeMul_Read_Receive> instance = new CommandGeneric_AsyncSend<IntegrationTimeMul_Read_Send, IntegrationTimeMul_Read_Receive>((uint)CommandCodes.LightSensor.IntegrationTimeMul_Read);
            CommandGeneric_AsyncReceive<IntegrationTimeMul_Read_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            // The pool gets the handle that SendAsync returned, which is already bound to this
            // call's OnReceived and timeout.
            AddAsyncPacketToPool(asyncPacket);
        }
        public void LightSensorWriteIntegrationTimeMul(CommTarget commTarget, IntegrationTimeMul_Write_Send param, int timeout, CommandGeneric_AsyncReceive<IntegrationTimeMul_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // Passing IntegrationTimeMul_Write_Send selects this overload, which sends the
            // IntegrationTimeMul_Write code and expects an IntegrationTimeMul_Write_Receive reply.
            CommandGeneric_AsyncSend<IntegrationTimeMul_Write_Send, IntegrationTimeMul_Write_Receive> instance = new CommandGeneric_AsyncSend<IntegrationTimeMul_Write_Send, IntegrationTimeMul_Write_Receive>((uint)CommandCodes.LightSensor.IntegrationTimeMul_Write);
            CommandGeneric_AsyncReceive<IntegrationTimeMul_Write_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }

        public void LEDread(CommTarget commTarget, LED_Read_Send param, int timeout, CommandGeneric_AsyncReceive<LED_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // The request is two bytes, sensor index then LED index. LED_Read_Receive decodes the
            // reply and treats any nonzero state byte as on.
            CommandGeneric_AsyncSend<LED_Read_Send, LED_Read_Receive> instance = new CommandGeneric_AsyncSend<LED_Read_Send, LED_Read_Receive>((uint)CommandCodes.LightSensor.LEDstate_Read);
            CommandGeneric_AsyncReceive<LED_Read_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        public void LEDwrite(CommTarget commTarget, LED_Write_Send param, int timeout, CommandGeneric_AsyncReceive<LED_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            // LED_Write_Send packs the sensor index, the LED index and a 0 or 1 state byte.
            // LED_Write_Receive never looks at the reply bytes, so its Error is ERR_OK whenever it
            // decodes.
            CommandGeneric_AsyncSend<LED_Write_Send, LED_Write_Receive> instance = new CommandGeneric_AsyncSend<LED_Write_Send, LED_Write_Receive>((uint)CommandCodes.LightSensor.LEDstate_Write);
            CommandGeneric_AsyncReceive<LED_Write_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// The four chromaticity reads differ only in their type pair and command code; their
        /// request and reply layouts live in those types.
        /// </summary>
        public void Read_CIE1931_xy(CommTarget commTarget, Read_CIE1931_xy_Send param, int timeout, CommandGeneric_AsyncReceive<Read_CIE1931_xy_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Read_CIE1931_xy_Send, Read_CIE1931_xy_Receive> instance = new CommandGeneric_AsyncSend<Read_CIE1931_xy_Send, Read_CIE1931_xy_Receive>((uint)CommandCodes.LightSensor.Read_CIE1931_xy);
            CommandGeneric_AsyncReceive<Read_CIE1931_xy_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        public void Read_CIE1976_DUV(CommTarget commTarget, Read_CIE1976_DUV_Send param, int timeout, CommandGeneric_AsyncReceive<Read_CIE1976_DUV_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Read_CIE1976_DUV_Send, Read_CIE1976_DUV_Receive> instance = new CommandGeneric_AsyncSend<Read_CIE1976_DUV_Send, Read_CIE1976_DUV_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_DUV);
            CommandGeneric_AsyncReceive<Read_CIE1976_DUV_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        public void Read_CIE1976_up_vp(CommTarget commTarget, Read_CIE1976_up_vp_Send param, int timeout, CommandGeneric_AsyncReceive<Read_CIE1976_up_vp_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Read_CIE1976_up_vp_Send, Read_CIE1976_up_vp_Receive> instance = new CommandGeneric_AsyncSend<Read_CIE1976_up_vp_Send, Read_CIE1976_up_vp_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_up_vp);
            CommandGeneric_AsyncReceive<Read_CIE1976_up_vp_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        public void Read_CIE1976_uv(CommTarget commTarget, Read_CIE1976_uv_Send param, int timeout, CommandGeneric_AsyncReceive<Read_CIE1976_uv_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Read_CIE1976_uv_Send, Read_CIE1976_uv_Receive> instance = new CommandGeneric_AsyncSend<Read_CIE1976_uv_Send, Read_CIE1976_uv_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_uv);
            CommandGeneric_AsyncReceive<Read_CIE1976_uv_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Same pattern as the chromaticity reads, using the ReadBig_XYZ code.
        /// </summary>
        public void ReadBig_XYZ(CommTarget commTarget, ReadBig_XYZ_Send param, int timeout, CommandGeneric_AsyncReceive<ReadBig_XYZ_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ReadBig_XYZ_Send, ReadBig_XYZ_Receive> instance = new CommandGeneric_AsyncSend<ReadBig_XYZ_Send, ReadBig_XYZ_Receive>((uint)CommandCodes.LightSensor.ReadBig_XYZ);
            CommandGeneric_AsyncReceive<ReadBig_XYZ_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Same pattern, using the ReadCCT code.
        /// </summary>
        public void ReadCCT(CommTarget commTarget, ReadCCT_Send param, int timeout, CommandGeneric_AsyncReceive<ReadCCT_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ReadCCT_Send, ReadCCT_Receive> instance = new CommandGeneric_AsyncSend<ReadCCT_Send, ReadCCT_Receive>((uint)CommandCodes.LightSensor.ReadCCT);
            CommandGeneric_AsyncReceive<ReadCCT_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// The method name and the code name differ: this sends
        /// CommandCodes.LightSensor.ReadIllumination.
        /// </summary>
        public void LightSensorIlluminationRead(CommTarget commTarget, ReadLightIllumination_Send param, int timeout, CommandGeneric_AsyncReceive<ReadLightIllumination_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ReadLightIllumination_Send, ReadLightIllumination_Receive> instance = new CommandGeneric_AsyncSend<ReadLightIllumination_Send, ReadLightIllumination_Receive>((uint)CommandCodes.LightSensor.ReadIllumination);
            CommandGeneric_AsyncReceive<ReadLightIllumination_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Takes no request argument. The method builds an empty ReadSensorCount_Send itself and
        /// passes it to SendAsync.
        /// </summary>
        public void ReadSensorCount(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<ReadSensorCount_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ReadSensorCount_Send, ReadSensorCount_Receive> instance = new CommandGeneric_AsyncSend<ReadSensorCount_Send, ReadSensorCount_Receive>((uint)CommandCodes.LightSensor.ReadSensorCount);
            CommandGeneric_AsyncReceive<ReadSensorCount_Receive> asyncPacket = instance.SendAsync(commTarget, new ReadSensorCount_Send(), timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Uses the ReadRawSensorData code.
        /// </summary>
        public void ReadSensorRAWdata(CommTarget commTarget, ReadSensorRAWdata_Send param, int timeout, CommandGeneric_AsyncReceive<ReadSensorRAWdata_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<ReadSensorRAWdata_Send, ReadSensorRAWdata_Receive> instance = new CommandGeneric_AsyncSend<ReadSensorRAWdata_Send, ReadSensorRAWdata_Receive>((uint)CommandCodes.LightSensor.ReadRawSensorData);
            CommandGeneric_AsyncReceive<ReadSensorRAWdata_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// The gain read and the gain write differ only in their type pairs and codes. If a pair
        /// and a code are mismatched, one command is sent and the reply is decoded as the other.
        /// </summary>
        public void SensorGain_Read(CommTarget commTarget, SensorGain_Read_Send param, int timeout, CommandGeneric_AsyncReceive<SensorGain_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SensorGain_Read_Send, SensorGain_Read_Receive> instance = new CommandGeneric_AsyncSend<SensorGain_Read_Send, SensorGain_Read_Receive>((uint)CommandCodes.LightSensor.SensorGain_Read);
            CommandGeneric_AsyncReceive<SensorGain_Read_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        public void SensorGain_Write(CommTarget commTarget, SensorGain_Write_Send param, int timeout, CommandGeneric_AsyncReceive<SensorGain_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SensorGain_Write_Send, SensorGain_Write_Receive> instance = new CommandGeneric_AsyncSend<SensorGain_Write_Send, SensorGain_Write_Receive>((uint)CommandCodes.LightSensor.SensorGain_Write);
            CommandGeneric_AsyncReceive<SensorGain_Write_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
    }
}
