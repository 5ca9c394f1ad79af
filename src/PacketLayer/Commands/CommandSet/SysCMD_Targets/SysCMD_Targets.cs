/*
 * Queries a device for its list of targets, offered both as an asynchronous call and as a blocking
 * call. The request payload is empty. The reply starts with a count byte followed by three bytes
 * per target (index, type and state), which DecodePacket turns into TargetData records. The async
 * class sends through CommandGeneric_AsyncSend and adds the pending receive object to the base
 * pool. The sync class returns the object produced by SendSync directly.
 */
using System.Collections.Generic;

using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.Utils.Variables;
using CommunicationLibrary.Communication;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.SysCMD_Targets
{
    public class TargetData
    {
        public byte TargetIndex, TargetType, TargetState;
    }
    public class GetTargets_Receive : ReceiveDataInterface
    {
        /// <summary>
        /// Created empty in the constructor, so it is not null before the first decode.
        /// </summary>
        public List<TargetData> Target;

        //--------------------------------------------------------------------------------------------------
        public ErrorCode Error { get; set; }
        //--------------------------------------------------------------------------------------------------
        public GetTargets_Receive()
        {
            Target = new List<TargetData>();
        }
        //--------------------------------------------------------------------------------------------------
        public void DecodePacket(List<byte> data)
        {
            try
            {
                // The count byte drives the loop, and record i sits at bytes 3i+1 to 3i+3. For
                // data [2, 0,1,1, 1,2,0], target 0 is (0,1,1) and target 1 is (1,2,0). A reply
                // shorter than 1 + 3 × count throws on an index, and bytes beyond that length are
                // ignored.
                int targetCount = data[0];
                List<TargetData> tmpTarget = new List<TargetData>();
                for (int i = 0; i < targetCount; i++)
                {
                    tmpTarget.Add(new TargetData() { TargetIndex = data[i * 3 + 1], TargetType = data[i * 3 + 2], TargetState = data[i * 3 + 3] });
                }
                // The list is replaced only after every record has been read, so a failed decode
                // leaves the previous Target list in place.
                Target = tmpTarget;
                Error = ErrorCode.ERR_OK;
            }
            catch { Error = ErrorCode.ErrParsingError; }
        }
    }
    public class GetTargets_Send : SendDataInterface
    {
        public List<byte> CodePacket()
        {
            List<byte> tmp = new List<byte>();
            return tmp;
        }
    };

    public class SysCMD_Targets_Async : Async_API_Base
    {
        public SysCMD_Targets_Async() { }
        public void GetTargets(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<GetTargets_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<GetTargets_Send, GetTargets_Receive> tmpCmd = new CommandGeneric_AsyncSend<GetTargets_Send, GetTargets_Receive>((uint)CommandCodes.SysCMDtargets.GetTargets);
            CommandGeneric_AsyncReceive<GetTargets_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, new GetTargets_Send(), timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
    }
    public class SysCMD_Targets_Sync
    {
        /// <summary>
        /// Passes the timeout to SendSync and returns whatever receive object it produces. The
        /// Error on that object tells whether the decode succeeded.
        /// </summary>
        public GetTargets_Receive GetTargets(CommTarget commTarget, int timeout)
        {
            CommandGeneric_Sync<GetTargets_Send, GetTargets_Receive> tmpCmd = new CommandGeneric_Sync<GetTargets_Send, GetTargets_Receive>((uint)CommandCodes.SysCMDtargets.GetTargets);
            return tmpCmd.SendSync(commTarget, new GetTargets_Send(), timeout);
        }
    }
}
