/*
 * Exposes each light-sensor command as one method that pairs a Send type with its Receive type and
 * a command code from CommandCodes.LightSensor. Each method builds a fresh CommandGeneric_Sync for
 * its code, cast to uint, and returns whatever SendSync yields for the given target, parameters
 * and timeout. The class has no fields, so it keeps nothing between calls and imposes no call
 * order. The request bytes come from the parameter object.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor
{
    public class LightSensor_Sync
    {           
        /// <summary>
        /// The code passed to the constructor must belong to the same command as the two type
        /// arguments. Otherwise a payload laid out for one command goes out under another.
        /// </summary>
        public IntegrationTimeMul_Read_Receive LightSensorReadIntegrationTimeMul(CommTarget commTarget, IntegrationTimeMul_Read_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <IntegrationTimeMul_Read_Send, IntegrationTimeMul_Read_Receive> command = new CommandGeneric_Sync<IntegrationTimeMul_Read_Send, IntegrationTimeMul_Read_Receive>((uint)CommandCodes.LightSensor.IntegrationTimeMul_Read); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// IntegrationTimeMul_Write_Send puts the sensor index before the 16-bit multiplier. Its
        /// Receive type sets ERR_OK without reading the reply.
        /// </summary>
        public IntegrationTimeMul_Write_Receive LightSensorWriteIntegrationTimeMul(CommTarget commTarget, IntegrationTimeMul_Write_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <IntegrationTimeMul_Write_Send, IntegrationTimeMul_Write_Receive> command = new CommandGeneric_Sync<IntegrationTimeMul_Write_Send, IntegrationTimeMul_Write_Receive>((uint)CommandCodes.LightSensor.IntegrationTimeMul_Write); return command.SendSync(commTarget, param, timeout); 
        }
        public LED_Read_Receive LEDread(CommTarget commTarget, LED_Read_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <LED_Read_Send, LED_Read_Receive> command = new CommandGeneric_Sync<LED_Read_Send, LED_Read_Receive>((uint)CommandCodes.LightSensor.LEDstate_Read); return command.SendSync(commTarget, param, timeout); 
        }
        public LED_Write_Receive LEDwrite(CommTarget commTarget, LED_Write_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <LED_Write_Send, LED_Write_Receive> command = new CommandGeneric_Sync<LED_Write_Send, LED_Write_Receive>((uint)CommandCodes.LightSensor.LEDstate_Write); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// This reply is decoded as the sensor index followed by floats x and y at offsets 1 and 5.
        /// </summary>
        public Read_CIE1931_xy_Receive Read_CIE1931_xy(CommTarget commTarget, Read_CIE1931_xy_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <Read_CIE1931_xy_Send, Read_CIE1931_xy_Receive> command = new CommandGeneric_Sync<Read_CIE1931_xy_Send, Read_CIE1931_xy_Receive>((uint)CommandCodes.LightSensor.Read_CIE1931_xy); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// The reply holds one float, DUV, at offset 1 after the sensor index.
        /// </summary>
        public Read_CIE1976_DUV_Receive Read_CIE1976_DUV(CommTarget commTarget, Read_CIE1976_DUV_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <Read_CIE1976_DUV_Send, Read_CIE1976_DUV_Receive> command = new CommandGeneric_Sync<Read_CIE1976_DUV_Send, Read_CIE1976_DUV_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_DUV); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// This reply has the same layout as Read_CIE1976_uv: a sensor index, then two floats at
        /// offsets 1 and 5. Only the command code and the field names differ.
        /// </summary>
        public Read_CIE1976_up_vp_Receive Read_CIE1976_up_vp(CommTarget commTarget, Read_CIE1976_up_vp_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <Read_CIE1976_up_vp_Send, Read_CIE1976_up_vp_Receive> command = new CommandGeneric_Sync<Read_CIE1976_up_vp_Send, Read_CIE1976_up_vp_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_up_vp); return command.SendSync(commTarget, param, timeout); 
        }
        public Read_CIE1976_uv_Receive Read_CIE1976_uv(CommTarget commTarget, Read_CIE1976_uv_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <Read_CIE1976_uv_Send, Read_CIE1976_uv_Receive> command = new CommandGeneric_Sync<Read_CIE1976_uv_Send, Read_CIE1976_uv_Receive>((uint)CommandCodes.LightSensor.Read_CIE1976_uv); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// This reply is the widest float reading here: three floats after the sensor index.
        /// </summary>
        public ReadBig_XYZ_Receive ReadBig_XYZ(CommTarget commTarget, ReadBig_XYZ_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <ReadBig_XYZ_Send, ReadBig_XYZ_Receive> command = new CommandGeneric_Sync<ReadBig_XYZ_Send, ReadBig_XYZ_Receive>((uint)CommandCodes.LightSensor.ReadBig_XYZ); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// The request holds only the sensor index, and the reply's CCT float sits at offset 1.
        /// </summary>
        public ReadCCT_Receive ReadCCT(CommTarget commTarget, ReadCCT_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <ReadCCT_Send, ReadCCT_Receive> command = new CommandGeneric_Sync<ReadCCT_Send, ReadCCT_Receive>((uint)CommandCodes.LightSensor.ReadCCT); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// The command code sent is ReadIllumination. The reply is the sensor index and one float.
        /// </summary>
        public ReadLightIllumination_Receive LightSensorIlluminationRead(CommTarget commTarget, ReadLightIllumination_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <ReadLightIllumination_Send, ReadLightIllumination_Receive> command = new CommandGeneric_Sync<ReadLightIllumination_Send, ReadLightIllumination_Receive>((uint)CommandCodes.LightSensor.ReadIllumination); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// Unlike the other methods, this one takes no parameter object. The ReadSensorCount_Send
        /// it creates encodes to an empty list, so the request carries no payload bytes.
        /// </summary>
        public ReadSensorCount_Receive ReadSensorCount(CommTarget commTarget, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <ReadSensorCount_Send, ReadSensorCount_Receive> command = new CommandGeneric_Sync<ReadSensorCount_Send, ReadSensorCount_Receive>((uint)CommandCodes.LightSensor.ReadSensorCount); return command.SendSync(commTarget, new ReadSensorCount_Send(), timeout);
        }
        /// <summary>
        /// The request names both sensor and channel. The reply is decoded as sensor index, channel
        /// and a 16-bit value from offset 2.
        /// </summary>
        public ReadSensorRAWdata_Receive ReadSensorRAWdata(CommTarget commTarget, ReadSensorRAWdata_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <ReadSensorRAWdata_Send, ReadSensorRAWdata_Receive> command = new CommandGeneric_Sync<ReadSensorRAWdata_Send, ReadSensorRAWdata_Receive>((uint)CommandCodes.LightSensor.ReadRawSensorData); return command.SendSync(commTarget, param, timeout); 
        }
        /// <summary>
        /// Gain travels as one byte cast to and from SensorGain_t. A byte matching no enum member
        /// still passes the cast.
        /// </summary>
        public SensorGain_Read_Receive SensorGain_Read(CommTarget commTarget, SensorGain_Read_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <SensorGain_Read_Send, SensorGain_Read_Receive> command = new CommandGeneric_Sync<SensorGain_Read_Send, SensorGain_Read_Receive>((uint)CommandCodes.LightSensor.SensorGain_Read); return command.SendSync(commTarget, param, timeout); 
        }
        public SensorGain_Write_Receive SensorGain_Write(CommTarget commTarget, SensorGain_Write_Send param, int timeout)
        {
            APIcommandPacket.Sync.CommandGeneric_Sync <SensorGain_Write_Send, SensorGain_Write_Receive> command = new CommandGeneric_Sync<SensorGain_Write_Send, SensorGain_Write_Receive>((uint)CommandCodes.LightSensor.SensorGain_Write); return command.SendSync(commTarget, param, timeout); 
        }
        
    }
}
