/*
 * Groups the command sets for a light sensor client: system-independent, other hardware and light
 * sensor containers, plus a RawMemoryAPIextension. No member is built from another, so the order
 * of the constructor's assignments has no effect on the result.
 */
using CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.LightSensor;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.OtherHW;
using CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SystemIndependent;

namespace CommunicationLibrary.Communication.API.LightSensor
{
    public class LightSensorAPI
    {
        public Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync> SysIndependent;

        public Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync> OtherHW;

        public Generic_CMDcontainer<LightSensor_Async, LightSensor_Sync> LightSensor;

        public RawMemoryAPIextension RawMemory;


        public LightSensorAPI()
        {
            SysIndependent  = new Generic_CMDcontainer<SystemIndependent_Async, SystemIndependent_Sync>();
            OtherHW         = new Generic_CMDcontainer<OtherHW_Async, OtherHW_Sync>();
            LightSensor     = new Generic_CMDcontainer<LightSensor_Async, LightSensor_Sync>();
            // Takes no argument here, so it shares no Sync object with the three containers built
            // before it.
            RawMemory       = new RawMemoryAPIextension();
        }

    }
}
