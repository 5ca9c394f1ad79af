/*
 * Carries a progress report as a whole-number percent and a message; the parameterless constructor
 * gives 0 and an empty string.
 */
using System;

namespace CommunicationLibrary.Communication.APIextensions.RawMemory_Bootloader
{
    public class RawMemoryAPIextension_data
    {
        public Int32 percent;
        public string message;

        public RawMemoryAPIextension_data()
        {
            percent = 0;
            message = "";
        }
        public RawMemoryAPIextension_data(Int32 percent, string message)
        {
            this.percent = percent;
            this.message = message;
        }
    }
}
