// Stand-in for the device's object transfer: it stores the object it is sent and returns it,
// so the reply is the request's payload (ID and object bytes).
namespace DeviceStandIn
{
    public partial class StandInDevice
    {
        /// <summary>0x230 (C# binary object) and 0x231 (JSON object): sends back the ID and object bytes.</summary>
        [Command(0x230)]
        [Command(0x231)]
        private Reply ObjectTransfer(Request request)
        {
            return Reply.Ok(request.Data);
        }
    }
}
