using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{

	/// <summary>FSIO_Async class.</summary>
	public class FSIO_Async : Async_API_Base
	{
		/// <summary>Initializes a new instance of the <see cref="FSIO_Async" /> class.</summary>
		public FSIO_Async()
		{


		}

		/// <summary>Creates a file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void CreateFile(General.Target.CommTarget commTarget, FSIO_CreateFile_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_CreateFile_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// Each call builds a fresh request bound to the CreateFile command code. The code
			// selects the command on the wire, so the send and receive types here must stay paired
			// with it.
			CommandGeneric_AsyncSend<FSIO_CreateFile_Send, FSIO_CreateFile_Receive > Request = new CommandGeneric_AsyncSend<FSIO_CreateFile_Send, FSIO_CreateFile_Receive>((uint)CommandCodes.FSIO.CreateFile);
			CommandGeneric_AsyncReceive<FSIO_CreateFile_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			// The method returns nothing, so the reply reaches the caller only through OnReceived.
			// The pending receive is handed to the base class pool after SendAsync returns.
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Deletes a file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void DeleteFile(General.Target.CommTarget commTarget, FSIO_DeleteFile_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_DeleteFile_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// Same send-then-pool pattern as CreateFile, bound to the DeleteFile command code.
			CommandGeneric_AsyncSend<FSIO_DeleteFile_Send, FSIO_DeleteFile_Receive > Request = new CommandGeneric_AsyncSend<FSIO_DeleteFile_Send, FSIO_DeleteFile_Receive>((uint)CommandCodes.FSIO.DeleteFile);
			CommandGeneric_AsyncReceive<FSIO_DeleteFile_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Formats the drive.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void FormatDrive(General.Target.CommTarget commTarget, FSIO_FormatDrive_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_FormatDrive_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// param is passed through unchanged; the FormatDrive command code alone decides which
			// command the target runs.
			CommandGeneric_AsyncSend<FSIO_FormatDrive_Send, FSIO_FormatDrive_Receive > Request = new CommandGeneric_AsyncSend<FSIO_FormatDrive_Send, FSIO_FormatDrive_Receive>((uint)CommandCodes.FSIO.FormatDrive);
			CommandGeneric_AsyncReceive<FSIO_FormatDrive_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Reads the drive list.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void ReadDriveList(General.Target.CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<FSIO_ReadDriveList_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// The caller supplies no parameter object because FSIO_ReadDriveList_Send has no
			// fields and always codes to an empty payload.
			CommandGeneric_AsyncSend<FSIO_ReadDriveList_Send, FSIO_ReadDriveList_Receive > Request = new CommandGeneric_AsyncSend<FSIO_ReadDriveList_Send, FSIO_ReadDriveList_Receive>((uint)CommandCodes.FSIO.ReadDriveList);
			CommandGeneric_AsyncReceive<FSIO_ReadDriveList_Receive> ReceivedMessage = Request.SendAsync(commTarget, new FSIO_ReadDriveList_Send(),timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Reads the file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void ReadFile(General.Target.CommTarget commTarget, FSIO_ReadFile_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_ReadFile_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// The file bytes arrive in FSIO_ReadFile_Receive.Data, after the 11-byte header its
			// decoder reads.
			CommandGeneric_AsyncSend<FSIO_ReadFile_Send, FSIO_ReadFile_Receive > Request = new CommandGeneric_AsyncSend<FSIO_ReadFile_Send, FSIO_ReadFile_Receive>((uint)CommandCodes.FSIO.ReadFile);
			CommandGeneric_AsyncReceive<FSIO_ReadFile_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Reads the file list.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void ReadFileList(General.Target.CommTarget commTarget, FSIO_ReadFileList_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_ReadFileList_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// The reply's FileList is filled only when the whole list decodes; otherwise Error
			// holds ErrParsingError.
			CommandGeneric_AsyncSend<FSIO_ReadFileList_Send, FSIO_ReadFileList_Receive > Request = new CommandGeneric_AsyncSend<FSIO_ReadFileList_Send, FSIO_ReadFileList_Receive>((uint)CommandCodes.FSIO.ReadFileList);
			CommandGeneric_AsyncReceive<FSIO_ReadFileList_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


		/// <summary>Writes the file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <param name="OnReceived">The on received.</param>
		public void WriteFile(General.Target.CommTarget commTarget, FSIO_WriteFile_Send param, int timeout, CommandGeneric_AsyncReceive<FSIO_WriteFile_Receive>.DlgOnAsyncDataReceived OnReceived)
		{
			// The request's length field is taken from param.Data, so param.Data must not be null
			// when this is called.
			CommandGeneric_AsyncSend<FSIO_WriteFile_Send, FSIO_WriteFile_Receive > Request = new CommandGeneric_AsyncSend<FSIO_WriteFile_Send, FSIO_WriteFile_Receive>((uint)CommandCodes.FSIO.WriteFile);
			CommandGeneric_AsyncReceive<FSIO_WriteFile_Receive> ReceivedMessage = Request.SendAsync(commTarget, param, timeout, OnReceived);
			AddAsyncPacketToPool(ReceivedMessage);
		}


	}
}
