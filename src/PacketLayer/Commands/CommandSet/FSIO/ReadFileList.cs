/*
 * Encodes a file-list request as a single drive-index byte and decodes the reply into file
 * entries. The reply carries an entry count at offset 2, followed by 51-byte records. Entries are
 * collected in a local list and only published to FileList once every record has parsed.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{

	/// <summary>FSIO_ReadFileList class.</summary>
	public class FSIO_ReadFileList_Send : SendDataInterface
	{
		/// <summary>The drive index</summary>
		public byte DriveIndex;

		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			List<byte> temp = new List<byte>
			{
				DriveIndex
			};
			return temp;
		}

	}

	/// <summary>FSIO_ReadFileList class.</summary>
	public class FSIO_ReadFileList_Receive : ReceiveDataInterface
	{
		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public ErrorCode Error
		{
			get;
			set;
		}

		/// <summary>The file list</summary>
		public List<FsioFileListItem> FileList;


		/// <summary>Initializes a new instance of the <see cref="FSIO_ReadFileList_Receive"/> class.</summary>
		public FSIO_ReadFileList_Receive()
		{
			FileList = new List<FsioFileListItem>();
		}


		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		public void DecodePacket(List<byte> data)
		{
			try
			{
				// The first two bytes are read past; only the count at offset 2 sets the loop
				// bound.
				GetVariable.GetUint16(data, 0);

				// total entries
				UInt16 total = GetVariable.GetUint16(data, 2);

				List<FsioFileListItem> entryL = new List<FsioFileListItem>(total);
				for (int i = 0; i < total; i++)
				{
					FsioFileListItem entry = new FsioFileListItem();
					// Record i starts at 4 + i * 51. For i = 1 that is byte 55, with the name at
					// bytes 70 to 101 and the timestamp at bytes 102 to 105.
					entry.FileExist = data[4 + i * 51] != 0;
					entry.DriveIndex = data[5 + i * 51];
					entry.FileIndex = GetVariable.GetUint16(data, 6 + i * 51);
					entry.DependedOnIndex = GetVariable.GetUint16(data, 8 + i * 51);
					entry.DependenceBelow = data[10 + i * 51] != 0;
					entry.Attributes = GetVariable.GetUint16(data, 11 + i * 51);
					entry.FileVersion = GetVariable.GetUint16(data, 13 + i * 51);
					entry.FileSize = GetVariable.GetUint32(data, 15 + i * 51);
					entry.FileName = GetVariable.GetString(data, 19 + i * 51, 32);
					entry.TimeStampOfCreation = GetVariable.GetUint32(data, 51 + i * 51);
					entryL.Add(entry);
				}

				// Assigned only after the loop, so a parse failure leaves the previous list in
				// place, which is an empty one on a fresh instance.
				FileList = entryL;
				Error = ErrorCode.ERR_OK;
			}
			catch
			{
				Error = ErrorCode.ErrParsingError;
			}

		}

	}
}
