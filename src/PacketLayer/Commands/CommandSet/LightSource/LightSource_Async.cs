/*
 * Offers the light source commands in callback form. Each method builds a CommandGeneric_AsyncSend
 * for one request type, reply type and command code. It starts the exchange with SendAsync and
 * hands the pending reply to the pool inherited from Async_API_Base. Results come through
 * OnReceived, not as a return value. LightSource_Sync uses the same type pairs and codes, so a
 * change here should be made there too.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightSource_Async : Async_API_Base
    {
        public LightSource_Async() { }
        /// <summary>
        /// Sends the ReadLightMode code; the reply is decoded as LightModeRead_Receive.
        /// </summary>
        public void LightModeRead(CommTarget commTarget, LightModeRead_Send param, int timeout, CommandGeneric_AsyncReceive<LightModeRead_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<LightModeRead_Send, LightModeRead_Receive> instance = new CommandGeneric_AsyncSend<LightModeRead_Send, LightModeRead_Receive>((uint)CommandCodes.LightSource.ReadLightMode);
            CommandGeneric_AsyncReceive<LightModeRead_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Sends the WriteLightMode code with the mode carried in LightModeWrite_Send.
        /// </summary>
        public void LightModeWrite(CommTarget commTarget, LightModeWrite_Send param, int timeout, CommandGeneric_AsyncReceive<LightModeWrite_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<LightModeWrite_Send, LightModeWrite_Receive> instance = new CommandGeneric_AsyncSend<LightModeWrite_Send, LightModeWrite_Receive>((uint)CommandCodes.LightSource.WriteLightMode);
            CommandGeneric_AsyncReceive<LightModeWrite_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Reads the DAC and PWM output with the ReadLightSourceOutput_DAC_PWM code.
        /// </summary>
        public void LightOutputRead_DAC_PWM(CommTarget commTarget, LightOutputRead_DAC_PWM_Send param, int timeout, CommandGeneric_AsyncReceive<LightOutputRead_DAC_PWM_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<LightOutputRead_DAC_PWM_Send, LightOutputRead_DAC_PWM_Receive> instance = new CommandGeneric_AsyncSend<LightOutputRead_DAC_PWM_Send, LightOutputRead_DAC_PWM_Receive>((uint)CommandCodes.LightSource.ReadLightSourceOutput_DAC_PWM);
            CommandGeneric_AsyncReceive<LightOutputRead_DAC_PWM_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// Writes the DAC and PWM output with the WriteLightSourceOutput_DAC_PWM code.
        /// </summary>
        public void LightOutputWrite_DAC_PWM(CommTarget commTarget, LightOutputWrite_DAC_PWM_Send param, int timeout, CommandGeneric_AsyncReceive<LightOutputWrite_DAC_PWM_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<LightOutputWrite_DAC_PWM_Send, LightOutputWrite_DAC_PWM_Receive> instance = new CommandGeneric_AsyncSend<LightOutputWrite_DAC_PWM_Send, LightOutputWrite_DAC_PWM_Receive>((uint)CommandCodes.LightSource.WriteLightSourceOutput_DAC_PWM);
            CommandGeneric_AsyncReceive<LightOutputWrite_DAC_PWM_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
        /// <summary>
        /// The request is the ID_reload value encoded as 32 bits by LightSettingsReload_Send. The
        /// reply is always decoded as ERR_OK.
        /// </summary>
        public void LightSettingsReload(CommTarget commTarget, LightSettingsReload_Send param, int timeout, CommandGeneric_AsyncReceive<LightSettingsReload_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<LightSettingsReload_Send, LightSettingsReload_Receive> instance = new CommandGeneric_AsyncSend<LightSettingsReload_Send, LightSettingsReload_Receive>((uint)CommandCodes.LightSource.ReloadSettings);
            CommandGeneric_AsyncReceive<LightSettingsReload_Receive> asyncPacket = instance.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(asyncPacket);
        }
    }
}
