using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
	/// <summary>FSIO_ReadFile_Send class.</summary>
	public class FSIO_ReadFile_Send : SendDataInterface
	{
		/// <summary>The drive index</summary>
		public byte DriveIndex;
		/// <summary>The file index</summary>
		public UInt16 FileIndex;
		/// <summary>The read offset</summary>
		public UInt32 Offset;
		/// <summary>The data size</summary>
		public UInt32 DataSize;




		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			// Fixed 11-byte request: drive index (1), file index (2), offset (4), requested size
			// (4). The reply header below uses the same field order.
			List<byte> temp = new List<byte>();
			temp.Add(DriveIndex);
			PutVariable.PutUint16(ref temp, FileIndex);
			PutVariable.PutUint32(ref temp, Offset);
			PutVariable.PutUint32(ref temp, DataSize);

			return temp;
		}

	}

	/// <summary>FSIO_ReadFile class.</summary>
	public class FSIO_ReadFile_Receive : ReceiveDataInterface
	{
		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public ErrorCode Error
		{
			get;
			set;
		}

		/// <summary>The drive index</summary>
		public byte DriveIndex;
		/// <summary>The file index</summary>
		public UInt16 FileIndex;
		/// <summary>The read offset</summary>
		public UInt32 ReadOffset;
		/// <summary>The data size</summary>
		public UInt32 DataSize;
		/// <summary>The data</summary>
		public Byte[] Data;


		/// <summary>Initializes a new instance of the <see cref="FSIO_ReadFile_Receive"/> class.</summary>
		public FSIO_ReadFile_Receive()
		{
			Data = new Byte[0];
		}


		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		public void DecodePacket(List<byte> data)
		{

			try
			{
				DriveIndex = data[0];
				FileIndex = GetVariable.GetUint16(data, 1);
				ReadOffset = GetVariable.GetUint32(data, 3);
				DataSize = GetVariable.GetUint32(data, 7);

				// The header is 1+2+4+4 = 11 bytes, and Data takes everything after it regardless
				// of DataSize. A packet of exactly 11 bytes gives an empty Data; a shorter one
				// ends in ErrParsingError.
				Data = data.GetRange(11, data.Count - 11).ToArray();

				Error = ErrorCode.ERR_OK;
			}
			catch
			{
				Error = ErrorCode.ErrParsingError;
			}

		}

	}
}
