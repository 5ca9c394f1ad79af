/*
 * Blocking counterparts of the object-transfer calls. Each method creates a fresh request for its
 * command code and returns the decoded reply object that SendSync produces for the given target
 * and timeout. The class holds no state between calls.
 */
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer
{
	/// <summary>ObjectTransfer_Sync class.</summary>
	public class ObjectTransfer_Sync
	{

		public ObjectTransfer_Sync()
		{

		}

		/// <summary>CsharpBinaryObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>CsharpBinaryObjectTransfer_Receive.</returns>
		public CsharpBinaryObjectTransfer_Receive CsharpBinaryObjectTransfer(CommTarget commTarget, CsharpBinaryObjectTransfer_Send param, int timeout)
		{
			// A new request is built per call, so concurrent calls do not share a request object.
			CommandGeneric_Sync<CsharpBinaryObjectTransfer_Send, CsharpBinaryObjectTransfer_Receive> Request = new CommandGeneric_Sync<CsharpBinaryObjectTransfer_Send, CsharpBinaryObjectTransfer_Receive>((uint)CommandCodes.ObjectTransfer.CsharpBinaryObjectTransfer);
			return Request.SendSync(commTarget, param, timeout);
		}


		/// <summary>JsonObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>JsonObjectTransfer_Receive.</returns>
		public JsonObjectTransfer_Receive JsonObjectTransfer(CommTarget commTarget, JsonObjectTransfer_Send param, int timeout)
		{
			// Returns JsonString undecoded; turning it into an object is left to the caller.
			CommandGeneric_Sync<JsonObjectTransfer_Send, JsonObjectTransfer_Receive> Request = new CommandGeneric_Sync<JsonObjectTransfer_Send, JsonObjectTransfer_Receive>((uint)CommandCodes.ObjectTransfer.JsonObjectTransfer);
			return Request.SendSync(commTarget, param, timeout);
		}


		/// <summary>JsonObjectTransfer.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>JsonObjectTransfer_Receive.</returns>
		public JsonObjectTransfer_Receive<R> JsonObjectTransfer<S, R>(CommTarget commTarget, JsonObjectTransfer_Send<S> param, int timeout)
		{
			// Shares the JSON command code with the overload above, and R fixes the type the reply
			// is deserialized into. JsonObjectTransfer_Receive<R>.DecodePacket catches parse
			// exceptions and sets Error to ErrParsingError, so the caller should check Error
			// before using DataObject.
			CommandGeneric_Sync<JsonObjectTransfer_Send<S>, JsonObjectTransfer_Receive<R>> Request = new CommandGeneric_Sync<JsonObjectTransfer_Send<S>, JsonObjectTransfer_Receive<R>>((uint)CommandCodes.ObjectTransfer.JsonObjectTransfer);
			return Request.SendSync(commTarget, param, timeout);
		}
	}
}
