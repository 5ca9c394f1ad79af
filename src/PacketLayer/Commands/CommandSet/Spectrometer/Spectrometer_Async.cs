/*
 * Exposes the spectrometer commands as asynchronous calls built on Async_API_Base. Every method
 * follows the same three steps. It creates a CommandGeneric_AsyncSend typed with the command's
 * send and receive payload classes and tagged with the matching CommandCodes.Spectrometer value.
 * It then calls SendAsync with the target, the request object, the timeout and the caller's
 * OnReceived delegate. Finally it hands the returned receive object to AddAsyncPacketToPool. None
 * of the methods returns a value, so the decoded reply reaches the caller only through OnReceived.
 */
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Async;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
    /// <summary>
    /// Declares no fields of its own. The pool that AddAsyncPacketToPool fills belongs to
    /// Async_API_Base.
    /// </summary>
    public class Spectrometer_Async : Async_API_Base
    {
        public Spectrometer_Async() { }
        /// <summary>
        /// Sends the one-byte request built from param.SensorIndex. The reply is decoded into
        /// IntegrationTime_Read_Receive: the current time and its minimum, maximum and step.
        /// </summary>
        public void IntegrationTime_Read(CommTarget commTarget, IntegrationTime_Read_Send param, int timeout, CommandGeneric_AsyncReceive<IntegrationTime_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<IntegrationTime_Read_Send, IntegrationTime_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<IntegrationTime_Read_Send, IntegrationTime_Read_Receive>((uint)CommandCodes.Spectrometer.IntegrationTimeRead);
            CommandGeneric_AsyncReceive<IntegrationTime_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// The request is five bytes, the index plus the 32-bit time. The reply echoes only the
        /// sensor index, so the applied value can only be learned through IntegrationTime_Read.
        /// </summary>
        public void IntegrationTime_Write(CommTarget commTarget, IntegrationTime_Write_Send param, int timeout, CommandGeneric_AsyncReceive<IntegrationTime_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<IntegrationTime_Write_Send, IntegrationTime_Write_Receive> tmpCmd = new CommandGeneric_AsyncSend<IntegrationTime_Write_Send, IntegrationTime_Write_Receive>((uint)CommandCodes.Spectrometer.IntegrationTimeWrite);
            CommandGeneric_AsyncReceive<IntegrationTime_Write_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// Reads the current smoothing values together with their maxima, which can be used to
        /// bound the values given to Smooth_Write.
        /// </summary>
        public void Smooth_Read(CommTarget commTarget, Smooth_Read_Send param, int timeout, CommandGeneric_AsyncReceive<Smooth_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Smooth_Read_Send, Smooth_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<Smooth_Read_Send, Smooth_Read_Receive>((uint)CommandCodes.Spectrometer.SmoothRead);
            CommandGeneric_AsyncReceive<Smooth_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// Sends three bytes, and no check against the maxima is made on this side before sending.
        /// </summary>
        public void Smooth_Write(CommTarget commTarget, Smooth_Write_Send param, int timeout, CommandGeneric_AsyncReceive<Smooth_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<Smooth_Write_Send, Smooth_Write_Receive> tmpCmd = new CommandGeneric_AsyncSend<Smooth_Write_Send, Smooth_Write_Receive>((uint)CommandCodes.Spectrometer.SmoothWrite);
            CommandGeneric_AsyncReceive<Smooth_Write_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// Takes no request object. A new SpectralSensorCount_Read_Send is built here because its
        /// fields are private and fixed, so every call sends the same payload. Any reply that does
        /// not echo 0xFE decodes to ErrParsingError.
        /// </summary>
        public void SpectralSensorCount_Read(CommTarget commTarget, int timeout, CommandGeneric_AsyncReceive<SpectralSensorCount_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorCount_Read_Send, SpectralSensorCount_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorCount_Read_Send, SpectralSensorCount_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorCountRead);
            CommandGeneric_AsyncReceive<SpectralSensorCount_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, new SpectralSensorCount_Read_Send(), timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// The gain byte in the reply is decoded to a bool, with nonzero meaning true.
        /// </summary>
        public void SpectralSensorGain_Read(CommTarget commTarget, SpectralSensorGain_Read_Send param, int timeout, CommandGeneric_AsyncReceive<SpectralSensorGain_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorGain_Read_Send, SpectralSensorGain_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorGain_Read_Send, SpectralSensorGain_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorGainRead);
            CommandGeneric_AsyncReceive<SpectralSensorGain_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// The gain is sent as 1 or 0, and the reply carries only the sensor index.
        /// </summary>
        public void SpectralSensorGain_Write(CommTarget commTarget, SpectralSensorGain_Write_Send param, int timeout, CommandGeneric_AsyncReceive<SpectralSensorGain_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorGain_Write_Send, SpectralSensorGain_Write_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorGain_Write_Send, SpectralSensorGain_Write_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorGainWrite);
            CommandGeneric_AsyncReceive<SpectralSensorGain_Write_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// The reply is three bytes: the sensor index and a 16-bit offset.
        /// </summary>
        public void SpectralSensorOffset_Read(CommTarget commTarget, SpectralSensorOffset_Read_Send param, int timeout, CommandGeneric_AsyncReceive<SpectralSensorOffset_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorOffset_Read_Send, SpectralSensorOffset_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorOffset_Read_Send, SpectralSensorOffset_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorOffsetRead);
            CommandGeneric_AsyncReceive<SpectralSensorOffset_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// Sends the index followed by the 16-bit offset, and the reply echoes only the index.
        /// </summary>
        public void SpectralSensorOffset_Write(CommTarget commTarget, SpectralSensorOffset_Write_Send param, int timeout, CommandGeneric_AsyncReceive<SpectralSensorOffset_Write_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorOffset_Write_Send, SpectralSensorOffset_Write_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorOffset_Write_Send, SpectralSensorOffset_Write_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorOffsetWrite);
            CommandGeneric_AsyncReceive<SpectralSensorOffset_Write_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
        /// <summary>
        /// Uses CommandCodes.Spectrometer.SpectralSensorRead as the command code. The mode and
        /// period are fixed inside the send object, so only SensorIndex varies between calls. The
        /// receive object holds the decoded samples and the RemainingMeasurements byte from the
        /// reply.
        /// </summary>
        public void SpectralSensorRawData_Read(CommTarget commTarget, SpectralSensorRawData_Read_Send param, int timeout, CommandGeneric_AsyncReceive<SpectralSensorRawData_Read_Receive>.DlgOnAsyncDataReceived OnReceived)
        {
            CommandGeneric_AsyncSend<SpectralSensorRawData_Read_Send, SpectralSensorRawData_Read_Receive> tmpCmd = new CommandGeneric_AsyncSend<SpectralSensorRawData_Read_Send, SpectralSensorRawData_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorRead);
            CommandGeneric_AsyncReceive<SpectralSensorRawData_Read_Receive> tmpPacket = tmpCmd.SendAsync(commTarget, param, timeout, OnReceived);
            AddAsyncPacketToPool(tmpPacket);
        }
    }
}
