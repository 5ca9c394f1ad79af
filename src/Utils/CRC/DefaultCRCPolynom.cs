namespace CommunicationLibrary.Communication.Utils.CRC
{
    /// <summary>
    /// Default generator polynomials in normal form, without the top bit.
    /// </summary>
    public static class DefaultCRCPolynom
    {
        public const byte CRC_8_polynom = 0x31;      // CRC - 8 ( x^8+x^5+x^4+1 )
        public const ushort CRC_16_polynom = 0x8005;     // CRC - 16 ( x^16 + x^15 + x^2 + 1 )
        public const uint CRC_32_polynom = 0x04C11DB7; // CRC - 32 ( x^32 + x^26 + x^23 + x^16 + x^12 + x^11 + x^10 + x^8 + x^7 + x^5 + x^4 + x^2 + x^1 + 1 )
    }
}
