/*
 * Carries an arbitrary object as a 4-byte ID followed by the bytes produced by ObjectSerializer,
 * and rebuilds the object from that layout on receipt.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.ObjectSerDeser;
using CommunicationLibrary.Communication.Utils.Variables;
using System;
using System.Collections.Generic;
using System.IO;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer
{

	/// <summary>CsharpBinaryObjectTransfer_Send class.</summary>
	public class CsharpBinaryObjectTransfer_Send : SendDataInterface
	{
		public UInt32 ID = 0;

		public Object ObjectToSend;

		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			try
			{
				List<byte> temp = new List<byte>();
				PutVariable.PutUint32(ref temp, ID);


				ObjectSerializer oSr = new ObjectSerializer();

				temp.AddRange(oSr.SerializeToStream(ObjectToSend).ToArray());
				return temp;
			}
			catch (Exception)
			{
				// Any failure, including one in serialization, yields an empty payload with no ID.
				return new List<byte>();
			}

		}

	}

	/// <summary>CsharpBinaryObjectTransfer_Receive class.</summary>
	public class CsharpBinaryObjectTransfer_Receive : ReceiveDataInterface
	{

		public UInt32 ID;

		public Object ReceivedObject;

		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public ErrorCode Error
		{
			get;
			set;
		}

		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		public void DecodePacket(List<byte> data)
		{
			try
			{
				// The ID is read from bytes 0 to 3, matching where CodePacket wrote it.
				ID = GetVariable.GetUint32(data, 0);

				ObjectSerializer oSr = new ObjectSerializer();

				MemoryStream stream = new MemoryStream();
				// Copies every byte after the ID into the stream. A payload of exactly 4 bytes
				// gives an empty stream; one shorter than 4 throws in GetRange and sets
				// ErrParsingError.
				stream.Write(data.GetRange(4, data.Count - 4).ToArray(), 0, data.Count - 4);

				ReceivedObject = oSr.DeserializeFromStream(stream);

				Error = ErrorCode.ERR_OK;
			}
			catch (Exception)
			{
				Error = ErrorCode.ErrParsingError;
			}

		}

	}
}
