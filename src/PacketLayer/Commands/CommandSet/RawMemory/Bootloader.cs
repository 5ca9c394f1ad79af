/*
 * Enums for memory area types, the FPGA run command and the reported FPGA state, each a small
 * value starting at zero.
 */
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.General;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.RawMemory
{
    public enum AreaTypeT : int
    {
        Data = 0,
        ExecutableCode = 1,
        FPGAconfiguration = 2,
        ExtSlowFlashCode = 3,
        ExtSlowFlashData = 4,
    }

    public enum FPGArunData : byte
    {
        Stop = 0,
        Start = 1,
    }

    public enum FPGAstate : byte
    {
        Stopped = 0,
        TryingToStart = 1,
        Running = 2,
    }
}
