/*
 * Holds a USB vendor and product ID pair, which the pool uses to build a USB interface for one
 * device.
 */
using System;

namespace CommunicationLibrary.Communication.Interface.USB
{
    public class USB_VID_PID
    {
        public UInt16 VID;
        public UInt16 PID;

        public USB_VID_PID(UInt16 VID, UInt16 PID)
        {
            this.VID = VID;
            this.PID = PID;
        }
    }
}
