/*
 * Sends object-transfer commands without waiting for the reply. Each method builds a request
 * tagged with a command code, hands the parameters and the callback to SendAsync, and registers
 * the returned receive object through the base class's AddAsyncPacketToPool. The JSON methods
 * share one command code. The generic overload lets the caller choose the payload type that is
 * sent and the type the reply is deserialized into.
 */
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer
{
	/// <summary>ObjectTransfer_Async class.</summary>
	public class ObjectTransfer_Async : Async_API_Base
	{

		/// <summary>Initializes a new instance of the <see cref="ObjectTransfer_Async" /> class.</summary>
		public ObjectTransfer_Async()
		{


		}

		/// <summary>CsharpBinaryObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void CsharpBinaryObjectTransfer(General.Target.CommTarget commTarget, CsharpBinaryObjectTransfer_Send param, int timeout, CommandGeneric_AsyncReceive<CsharpBinaryObjectTransfer_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			CommandGeneric_AsyncSend<CsharpBinaryObjectTransfer_Send, CsharpBinaryObjectTransfer_Receive > Request = new CommandGeneric_AsyncSend<CsharpBinaryObjectTransfer_Send, CsharpBinaryObjectTransfer_Receive>((uint)CommandCodes.ObjectTransfer.CsharpBinaryObjectTransfer);
			// The callback is passed along with the timeout. The method itself returns nothing, so
			// the reply reaches the caller only through OnReceived.
			CommandGeneric_AsyncReceive<CsharpBinaryObjectTransfer_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>JsonObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void JsonObjectTransfer(General.Target.CommTarget commTarget, JsonObjectTransfer_Send param, int timeout, CommandGeneric_AsyncReceive<JsonObjectTransfer_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// Plain-string variant: the caller supplies ready JSON text and receives the reply's
			// text undecoded.
			CommandGeneric_AsyncSend<JsonObjectTransfer_Send, JsonObjectTransfer_Receive > Request = new CommandGeneric_AsyncSend<JsonObjectTransfer_Send, JsonObjectTransfer_Receive>((uint)CommandCodes.ObjectTransfer.JsonObjectTransfer);
			CommandGeneric_AsyncReceive<JsonObjectTransfer_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>JsonObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void JsonObjectTransfer<S, R>(General.Target.CommTarget commTarget, JsonObjectTransfer_Send<S> param, int timeout, CommandGeneric_AsyncReceive<JsonObjectTransfer_Receive<R>>.DlgOnAsyncDataReceived OnReceived)
		{
			// Uses the same command code as the non-generic overload. S only shapes how the
			// outgoing object is serialized to JSON, and R sets the type the reply's JSON is read
			// back as, so the two need not match.
			CommandGeneric_AsyncSend<JsonObjectTransfer_Send<S>, JsonObjectTransfer_Receive<R> > Request = new CommandGeneric_AsyncSend<JsonObjectTransfer_Send<S>, JsonObjectTransfer_Receive<R>>((uint)CommandCodes.ObjectTransfer.JsonObjectTransfer);
			CommandGeneric_AsyncReceive<JsonObjectTransfer_Receive<R>> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}

	}
}
