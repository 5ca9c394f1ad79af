using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.General.Target;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.FSIO
{
	/// <summary>
	/// Blocking counterpart of FSIO_Async: each method sends one FSIO command and returns the reply
	/// from SendSync. Decode failures in the reply classes show up in the returned object's Error,
	/// because their decoders catch the exception.
	/// </summary>
	public class FSIO_Sync
	{

		public FSIO_Sync()
		{

		}

		/// <summary>Creates a file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_CreateFile_Receive.</returns>
		public FSIO_CreateFile_Receive CreateFile(CommTarget commTarget, FSIO_CreateFile_Send param, int timeout)
		{
			// A new request is built per call, keyed by the same command code the async API uses,
			// so both APIs produce the same wire command.
			CommandGeneric_Sync<FSIO_CreateFile_Send, FSIO_CreateFile_Receive> Request = new CommandGeneric_Sync<FSIO_CreateFile_Send, FSIO_CreateFile_Receive>((uint)CommandCodes.FSIO.CreateFile);
			FSIO_CreateFile_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}


		/// <summary>Deletes a file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_DeleteFile_Receive.</returns>
		public FSIO_DeleteFile_Receive DeleteFile(CommTarget commTarget, FSIO_DeleteFile_Send param, int timeout)
		{
			CommandGeneric_Sync<FSIO_DeleteFile_Send, FSIO_DeleteFile_Receive> Request = new CommandGeneric_Sync<FSIO_DeleteFile_Send, FSIO_DeleteFile_Receive>((uint)CommandCodes.FSIO.DeleteFile);
			FSIO_DeleteFile_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}


		/// <summary>Formats the drive.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_FormatDrive_Receive.</returns>
		public FSIO_FormatDrive_Receive FormatDrive(CommTarget commTarget, FSIO_FormatDrive_Send param, int timeout)
		{
			CommandGeneric_Sync<FSIO_FormatDrive_Send, FSIO_FormatDrive_Receive> Request = new CommandGeneric_Sync<FSIO_FormatDrive_Send, FSIO_FormatDrive_Receive>((uint)CommandCodes.FSIO.FormatDrive);
			FSIO_FormatDrive_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}


		/// <summary>Reads the drive list.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_ReadDriveList_Receive.</returns>
		public FSIO_ReadDriveList_Receive ReadDriveList(CommTarget commTarget, int timeout)
		{
			CommandGeneric_Sync<FSIO_ReadDriveList_Send, FSIO_ReadDriveList_Receive> Request = new CommandGeneric_Sync<FSIO_ReadDriveList_Send, FSIO_ReadDriveList_Receive>((uint)CommandCodes.FSIO.ReadDriveList);
			// An empty FSIO_ReadDriveList_Send is created here because the command takes no
			// arguments; its payload is always zero bytes.
			FSIO_ReadDriveList_Receive ReceivedMessage = Request.SendSync(commTarget, new FSIO_ReadDriveList_Send(), timeout);
			return ReceivedMessage;
		}


		/// <summary>Reads the file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_ReadFile_Receive.</returns>
		public FSIO_ReadFile_Receive ReadFile(CommTarget commTarget, FSIO_ReadFile_Send param, int timeout)
		{
			CommandGeneric_Sync<FSIO_ReadFile_Send, FSIO_ReadFile_Receive> Request = new CommandGeneric_Sync<FSIO_ReadFile_Send, FSIO_ReadFile_Receive>((uint)CommandCodes.FSIO.ReadFile);
			// The returned Data holds every byte after the 11-byte header, which need not match
			// the DataSize field in length.
			FSIO_ReadFile_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}


		/// <summary>Reads the file list.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_ReadFileList_Receive.</returns>
		public FSIO_ReadFileList_Receive ReadFileList(CommTarget commTarget, FSIO_ReadFileList_Send param, int timeout)
		{
			CommandGeneric_Sync<FSIO_ReadFileList_Send, FSIO_ReadFileList_Receive> Request = new CommandGeneric_Sync<FSIO_ReadFileList_Send, FSIO_ReadFileList_Receive>((uint)CommandCodes.FSIO.ReadFileList);
			// FileList in the result stays empty when the reply fails to decode; check Error
			// before using it.
			FSIO_ReadFileList_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}


		/// <summary>Writes the file.</summary>
		/// <param name="commTarget">The comm target.</param>
		/// <param name="param">The parameter.</param>
		/// <param name="timeout">The timeout.</param>
		/// <returns>FSIO_WriteFile_Receive.</returns>
		public FSIO_WriteFile_Receive WriteFile(CommTarget commTarget, FSIO_WriteFile_Send param, int timeout)
		{
			CommandGeneric_Sync<FSIO_WriteFile_Send, FSIO_WriteFile_Receive> Request = new CommandGeneric_Sync<FSIO_WriteFile_Send, FSIO_WriteFile_Receive>((uint)CommandCodes.FSIO.WriteFile);
			// The reply carries no decoded fields; its Error is ERR_OK whenever DecodePacket runs.
			FSIO_WriteFile_Receive ReceivedMessage = Request.SendSync(commTarget, param, timeout);
			return ReceivedMessage;
		}

	}

}
