/*
 * Offers the same five light source commands as LightSource_Async, but returns the reply object
 * from SendSync instead of taking a callback. It does not derive from Async_API_Base and keeps no
 * pool or other state. Each call builds a new CommandGeneric_Sync from the type pair and command
 * code.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSource
{
    public class LightSource_Sync
    {
        public LightModeRead_Receive LightModeRead(CommTarget commTarget, LightModeRead_Send param, int timeout)
        {
            CommandGeneric_Sync<LightModeRead_Send, LightModeRead_Receive> instance = new CommandGeneric_Sync<LightModeRead_Send, LightModeRead_Receive>((uint)CommandCodes.LightSource.ReadLightMode);
            // The timeout is passed on unchanged, and the caller gets exactly what SendSync
            // returns, so its Error field should be checked before use.
            return instance.SendSync(commTarget, param, timeout);
        }
        public LightModeWrite_Receive LightModeWrite(CommTarget commTarget, LightModeWrite_Send param, int timeout)
        {
            CommandGeneric_Sync<LightModeWrite_Send, LightModeWrite_Receive> instance = new CommandGeneric_Sync<LightModeWrite_Send, LightModeWrite_Receive>((uint)CommandCodes.LightSource.WriteLightMode);
            return instance.SendSync(commTarget, param, timeout);
        }
        public LightOutputRead_DAC_PWM_Receive LightOutputRead_DAC_PWM(CommTarget commTarget, LightOutputRead_DAC_PWM_Send param, int timeout)
        {
            CommandGeneric_Sync<LightOutputRead_DAC_PWM_Send, LightOutputRead_DAC_PWM_Receive> instance = new CommandGeneric_Sync<LightOutputRead_DAC_PWM_Send, LightOutputRead_DAC_PWM_Receive>((uint)CommandCodes.LightSource.ReadLightSourceOutput_DAC_PWM);
            return instance.SendSync(commTarget, param, timeout);
        }
        public LightOutputWrite_DAC_PWM_Receive LightOutputWrite_DAC_PWM(CommTarget commTarget, LightOutputWrite_DAC_PWM_Send param, int timeout)
        {
            CommandGeneric_Sync<LightOutputWrite_DAC_PWM_Send, LightOutputWrite_DAC_PWM_Receive> instance = new CommandGeneric_Sync<LightOutputWrite_DAC_PWM_Send, LightOutputWrite_DAC_PWM_Receive>((uint)CommandCodes.LightSource.WriteLightSourceOutput_DAC_PWM);
            // Uses the same write code as LightSource_Async.LightOutputWrite_DAC_PWM, so both send
            // identical requests for the same param.
            return instance.SendSync(commTarget, param, timeout);
        }
        public LightSettingsReload_Receive LightSettingsReload(CommTarget commTarget, LightSettingsReload_Send param, int timeout)
        {
            CommandGeneric_Sync<LightSettingsReload_Send, LightSettingsReload_Receive> instance = new CommandGeneric_Sync<LightSettingsReload_Send, LightSettingsReload_Receive>((uint)CommandCodes.LightSource.ReloadSettings);
            // The reply is a LightSettingsReload_Receive whose Error is ERR_OK whenever it
            // decodes.
            return instance.SendSync(commTarget, param, timeout);
        }
    }
}
