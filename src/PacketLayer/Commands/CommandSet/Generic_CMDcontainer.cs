/*
 * Bundles one asynchronous and one synchronous command-set object, each built by its parameterless
 * constructor.
 */
namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet
{
    public class Generic_CMDcontainer<ASYNC,SYNC> where ASYNC : new() where SYNC : new()
    {
        public ASYNC Async;
        public SYNC Sync;

        public Generic_CMDcontainer()
        {
            Async = new ASYNC();
            Sync = new SYNC();
        }
    }
}
