/*
 * Holds a single public byte constant, GUID17, with value 0x03.
 */
using CommunicationLibrary.Communication.Utils.CRC;

namespace CommunicationLibrary.Communication.Utils.HWUID
{
    public static class HW_UID_extension
    {
        public static readonly byte GUID17 = 0x03;
    }
}
