namespace CommunicationLibrary.Communication.Utils
{
    public static class Conversions
    {
        /** Convert a byte array to a string of hexadecimal digits.
         *  
         *  @param array Bytes to convert.
         *  
         *  @return Two upper-case hexadecimal digits per byte.
         *  */
        public static string ConvertByteArrayToHexString(byte[] array)
        {
            string hexString = "";
            for (int i = 0; i < array.Length; i++)
            {
                hexString += ((array[i] & 0xF0) >> 4).ToString("X1");
                hexString += (array[i] & 0x0F).ToString("X1");
            }
            return hexString;
        }
    }
}
