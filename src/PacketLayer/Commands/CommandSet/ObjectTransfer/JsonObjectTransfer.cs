using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.ObjectTransfer
{

	/// <summary>JsonObjectTransfer_Send class.</summary>
	public class JsonObjectTransfer_Send : SendDataInterface
	{
		/// <summary>The identifier</summary>
		public UInt32 ID = 0;
		/// <summary>The JSON string</summary>
		public String JsonString = "";

		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			List<byte> temp = new List<byte>();
			PutVariable.PutUint32(ref temp, ID);
			// Layout: 4-byte ID, then the JSON text as UTF-8 with no length field and no byte
			// order mark. The receiver takes every byte after the ID as the text.
			temp.AddRange(Encoding.UTF8.GetBytes(JsonString));

			return temp;
		}

	}

	/// <summary>JsonObjectTransfer_Send class.</summary>
	public class JsonObjectTransfer_Send<T> : SendDataInterface
	{
		/// <summary>The data</summary>
		public T dataObject;
		/// <summary>The identifier</summary>
		public UInt32 ID = 0;

		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			List<byte> temp = new List<byte>();
			PutVariable.PutUint32(ref temp, ID);
			// Formatting.None writes the JSON without indentation or line breaks, so no whitespace
			// bytes are added to the payload.
			String s = JsonConvert.SerializeObject(dataObject, Formatting.None);
			temp.AddRange(Encoding.UTF8.GetBytes(s));

			return temp;
		}
	}

	/// <summary>JsonObjectTransfer_Receive class.</summary>
	public class JsonObjectTransfer_Receive : ReceiveDataInterface
	{
		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public ErrorCode Error
		{
			get;
			set;
		}

		/// <summary>The identifier</summary>
		public UInt32 ID;
		/// <summary>The JSON string</summary>
		public String JsonString = "";




		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		public void DecodePacket(List<byte> data)
		{
			try
			{
				ID = GetVariable.GetUint32(data, 0);
				// Everything from offset 4 to the end is the text. A 4-byte payload gives an empty
				// string; a shorter one gives ErrParsingError.
				JsonString = Encoding.UTF8.GetString(data.GetRange(4, data.Count - 4).ToArray());
				Error = ErrorCode.ERR_OK;
			}
			catch (Exception)
			{
				Error = ErrorCode.ErrParsingError;
			}

		}

	}

	/// <summary>JsonObjectTransfer_Receive class.</summary>
	public class JsonObjectTransfer_Receive<T> : ReceiveDataInterface
	{
		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public ErrorCode Error
		{
			get;
			set;
		}

		/// <summary>The data object</summary>
		public T DataObject;
		/// <summary>The identifier</summary>
		public UInt32 ID;




		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		public void DecodePacket(List<byte> data)
		{
			try
			{
				ID = GetVariable.GetUint32(data, 0);
				String JsonString = Encoding.UTF8.GetString(data.GetRange(4, data.Count - 4).ToArray());
				// A JSON text that does not fit T throws inside the try and is reported as
				// ErrParsingError. DataObject then keeps its previous value.
				DataObject = JsonConvert.DeserializeObject<T>(JsonString);
				Error = ErrorCode.ERR_OK;
			}
			catch (Exception)
			{
				Error = ErrorCode.ErrParsingError;
			}

		}

	}
}
