/*
 * Decodes the reply to the drive-list request into a list of drive entries, and builds that
 * request with an empty payload. The reply starts with a drive-count byte followed by fixed-size
 * records. The decoder picks the record size from the total payload length, and sets Error to show
 * whether parsing finished.
 */
using System;
using System.Collections.Generic;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{

	/// <summary>FSIO_ReadDriveList class.</summary>
	public class FSIO_ReadDriveList_Receive : ReceiveDataInterface
	{
		/// <summary>Gets or sets the error.</summary>
		/// <value>The error.</value>
		public CommunicationLibrary.Communication.General.ErrorCode Error
		{
			get;
			set;
		}

		public List<FsioDriveListItem> DriveList;

		/// <summary>Initializes a new instance of the <see cref="FSIO_ReadDriveList_Receive"/> class.</summary>
		public FSIO_ReadDriveList_Receive()
		{
			// Starts empty, so a reply with a zero count leaves an empty list rather than null.
			DriveList = new List<FsioDriveListItem>();
		}

		/// <summary>Decodes the packet.</summary>
		/// <param name="data">The data.</param>
		void ReceiveDataInterface.DecodePacket(List<byte> data)
		{
			try
			{
				int totalDevices = data[0];

				for (int i=0;i < totalDevices;i++)
				{
					FsioDriveListItem drive;
					drive = new FsioDriveListItem();

					// Record width comes from the whole payload length, not from i. It is 41 bytes
					// when the bytes after the count divide by 41: two drives give 1 + 82 = 83
					// bytes. Otherwise it is 37 bytes, which leaves out the allocation table size.
					if (((data.Count -1) % 41) == 0)
					{
						drive.DriveIndex = data[1+(i*41)];
						drive.DriveSize = GetVariable.GetUint32(data, 2+(i*41));
						drive.DriveName = GetVariable.GetString(data, 6+(i*41), 32);
						drive.AllocationTableSize = GetVariable.GetUint32(data, 38+(i * 41));

						DriveList.Add(drive);
					}
					else
					{
						drive.DriveIndex = data[1 + (i * 37)];
						drive.DriveSize = GetVariable.GetUint32(data, 2 + (i * 37));
						drive.DriveName = GetVariable.GetString(data, 6 + (i * 37), 32);
						drive.AllocationTableSize = 0;

						DriveList.Add(drive);
					}
				}

				Error = CommunicationLibrary.Communication.General.ErrorCode.ERR_OK;
			}
			catch
			{
				// Drives added before the failing read stay in DriveList.
				Error = CommunicationLibrary.Communication.General.ErrorCode.ErrParsingError;
			}

		}

	}

	/// <summary>FSIO_ReadDriveList class.</summary>
	public class FSIO_ReadDriveList_Send : SendDataInterface
	{
		/// <summary>Codes the packet.</summary>
		/// <returns>List&lt;System.Byte&gt;.</returns>
		public List<byte> CodePacket()
		{
			List<byte> temp = new List<byte>();
			return temp;
		}
	}
}
