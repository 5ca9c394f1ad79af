/*
 * Offers one blocking call per spectrometer command. Each call wraps a CommandGeneric_Sync typed
 * with the request and reply classes and keyed by a CommandCodes.Spectrometer value. Every method
 * builds a new command object, passes the target, request and timeout to SendSync, and returns the
 * reply that SendSync gives back. No state is kept between calls, so the methods do not depend on
 * one another or on call order.
 */
using System;
using CommunicationLibrary.Communication.General;
using CommunicationLibrary.Communication.General.Target;
using CommunicationLibrary.Communication.PacketLayer.APIcommandPacket.Sync;
using CommunicationLibrary.Communication.Utils.Variables;

namespace CommunicationLibrary.Communication.PacketLayer.Commands.CommandSet.Spectrometer
{
     public class Spectrometer_Sync
     {
          public IntegrationTime_Read_Receive IntegrationTime_Read(CommTarget commTarget, IntegrationTime_Read_Send param, Int32 timeout)
          {
               // The enum code is cast to uint for the command constructor. The first type
               // argument must match the param passed to SendSync.
               var APIcommand = new CommandGeneric_Sync<IntegrationTime_Read_Send, IntegrationTime_Read_Receive>((uint)CommandCodes.Spectrometer.IntegrationTimeRead);    // common command code for all devices

               // The reply, and any exception, come straight from SendSync; this method adds no
               // handling of its own.
               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public IntegrationTime_Write_Receive IntegrationTime_Write(CommTarget commTarget, IntegrationTime_Write_Send param, Int32 timeout)
          {
               // Follows the read pattern, differing only in the type pair and the
               // IntegrationTimeWrite code.
               var APIcommand = new CommandGeneric_Sync<IntegrationTime_Write_Send, IntegrationTime_Write_Receive>((uint)CommandCodes.Spectrometer.IntegrationTimeWrite);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public Smooth_Read_Receive Smooth_Read(CommTarget commTarget, Smooth_Read_Send param, Int32 timeout)
          {
               // Pairs Smooth_Read_Send with Smooth_Read_Receive under the SmoothRead code.
               var APIcommand = new CommandGeneric_Sync<Smooth_Read_Send, Smooth_Read_Receive>((uint)CommandCodes.Spectrometer.SmoothRead);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public Smooth_Write_Receive Smooth_Write(CommTarget commTarget, Smooth_Write_Send param, Int32 timeout)
          {
               // Same shape, using the SmoothWrite code and the write type pair.
               var APIcommand = new CommandGeneric_Sync<Smooth_Write_Send, Smooth_Write_Receive>((uint)CommandCodes.Spectrometer.SmoothWrite);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public SpectralSensorCount_Read_Receive SpectralSensorCount_Read(CommTarget commTarget, Int32 timeout)
          {
               var APIcommand = new CommandGeneric_Sync<SpectralSensorCount_Read_Send, SpectralSensorCount_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorCountRead);    // common command code for all devices

               // This is the only method that takes no request from the caller; it sends a
               // SpectralSensorCount_Read_Send made with its default constructor.
               return APIcommand.SendSync(commTarget, new SpectralSensorCount_Read_Send(), timeout);

          }

          public SpectralSensorGain_Read_Receive SpectralSensorGain_Read(CommTarget commTarget, SpectralSensorGain_Read_Send param, Int32 timeout)
          {
               // The caller's param is passed through untouched, so any sensor selection it holds
               // is coded by that class.
               var APIcommand = new CommandGeneric_Sync<SpectralSensorGain_Read_Send, SpectralSensorGain_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorGainRead);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public SpectralSensorGain_Write_Receive SpectralSensorGain_Write(CommTarget commTarget, SpectralSensorGain_Write_Send param, Int32 timeout)
          {
               // Uses the SpectralSensorGainWrite code with the gain write type pair.
               var APIcommand = new CommandGeneric_Sync<SpectralSensorGain_Write_Send, SpectralSensorGain_Write_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorGainWrite);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public SpectralSensorOffset_Read_Receive SpectralSensorOffset_Read(CommTarget commTarget, SpectralSensorOffset_Read_Send param, Int32 timeout)
          {
               // Uses the SpectralSensorOffsetRead code with the offset read type pair.
               var APIcommand = new CommandGeneric_Sync<SpectralSensorOffset_Read_Send, SpectralSensorOffset_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorOffsetRead);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public SpectralSensorOffset_Write_Receive SpectralSensorOffset_Write(CommTarget commTarget, SpectralSensorOffset_Write_Send param, Int32 timeout)
          {
               // Uses the SpectralSensorOffsetWrite code with the offset write type pair.
               var APIcommand = new CommandGeneric_Sync<SpectralSensorOffset_Write_Send, SpectralSensorOffset_Write_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorOffsetWrite);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

          public SpectralSensorRawData_Read_Receive SpectralSensorRawData_Read(CommTarget commTarget, SpectralSensorRawData_Read_Send param, Int32 timeout)
          {
               // Sends under the SpectralSensorRead code and decodes the reply into
               // SpectralSensorRawData_Read_Receive.
               var APIcommand = new CommandGeneric_Sync<SpectralSensorRawData_Read_Send, SpectralSensorRawData_Read_Receive>((uint)CommandCodes.Spectrometer.SpectralSensorRead);    // common command code for all devices

               return APIcommand.SendSync(commTarget, param, timeout);

          }

     }




}
