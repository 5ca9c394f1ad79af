using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{

	/// <summary>FSIO_WriteFile_Send class.</summary>
	public class FSIO_WriteFile_Send : SendDataInterface
	{
		/// <summary>The drive index</summary>
		public byte DriveIndex = 0;
		/// <summary>The file index</summary>
		public UInt16 FileIndex = 0;
		/// <summary>The write position</summary>
		public UInt32 Offset = 0;
		/// <summary>The data to write</summary>
		public Byte[] Data;

		/// <summary> Initializes a new instance of the <see cref="FSIO_WriteFile_Send"/> class </summary>
		public FSIO_WriteFile_Send()
		{
			Data = new Byte[0];
		}

		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			List<byte> temp = new List<byte>();
			temp.Add(DriveIndex);
			PutVariable.PutUint16(ref temp, FileIndex);
			PutVariable.PutUint32(ref temp, Offset);
			// The length field comes from Data itself, so it always matches the bytes appended.
			// For example, 100 data bytes give a 111-byte payload.
			PutVariable.PutUint32(ref temp, (UInt32)Data.Length);
			temp.AddRange(Data);

			return temp;
		}

	}

	/// <summary>FSIO_WriteFile class.</summary>
	public class FSIO_WriteFile_Receive : ReceiveDataInterface
	{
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

			// The reply payload is not read; any reply that reaches decoding counts as success.
			Error = ErrorCode.ERR_OK;
		}
	}
}
