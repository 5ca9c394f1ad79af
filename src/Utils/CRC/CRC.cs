using System;
using System.Collections.Generic;

namespace CommunicationLibrary.Communication.Utils.CRC
{
    /// <summary>
    /// Bitwise CRC-8, most significant bit first, start value 0, no final XOR and no bit
    /// reflection.
    /// </summary>
    public class CRC_8
    {
        byte GeneracniPolynom;//binární pøedpis generaèního polynomu
        byte numberofbit;//hodnotící promìnná poètu bitù ovìøovaného bytu

        /// <summary>
        /// The polynomial is given without its x^8 term; the byte cast in CRC_compute drops that
        /// bit anyway.
        /// </summary>
        public CRC_8(byte GeneracniPolynom) //konstruktor pro nastavení generaèního polynomu
        {
            this.GeneracniPolynom = GeneracniPolynom; //v pamìti objektu si nastavení generátoru
            numberofbit = 0; //vynulování mìøítka bitù
        }
        public CRC_8() //konstruktor pro standardní generátor
        {
            GeneracniPolynom = DefaultCRCPolynom.CRC_8_polynom; //binární pøedpis generaèního polynomu, pokud neexistuje sem si muste pøidat nový
            numberofbit = 0; //hodnotící promìnná poètu bitù ovìøovaného bytu
        }
        public void GeneracniPolynomRefresh(byte GeneracniPolynom) //funkce pro zmìnu atributù generaèního polynomu v tøídì
        {
            this.GeneracniPolynom = GeneracniPolynom;
        }
        /// <summary>
        /// Processes one byte, shifting out eight bits. With polynomial 0x07, a remainder of 0 and
        /// input 0x01 give 0x07.
        /// </summary>
        private byte CRC_compute(byte CRCremainder, byte InputData) //nonstatic
        {
            CRCremainder = (byte)(CRCremainder ^ InputData);
            //pøedešlek pro CRC, ve kterém se bude uchovávat a pøesouvat po postupu CRC vytvoøeným promìnnou vstupních dat

            numberofbit = 8;//natavení poètu bitù pro následující cyklus

            while (numberofbit > 0) //tento výpoèet bude netržít, dokud se nevyèerpí bity pøímo na bytu
            {
                if ((CRCremainder & 0x80) > 0)
                {
                    CRCremainder = (byte)((CRCremainder << 1) ^ (GeneracniPolynom));
                }
                else
                    CRCremainder <<= 1;
                numberofbit--;
            }
            return CRCremainder;
        }

        /// <summary>
        /// Reads PoleDat[0] to PoleDat[PoleSize - 1]. A PoleSize of zero or less returns 0. A
        /// PoleSize above the array length throws IndexOutOfRangeException.
        /// </summary>
        public byte GetCRC_FromPartOfByteArray(byte[] PoleDat, int PoleSize) //funkce pro získání hodnoty CRC_8, vstupní data jsou pole bytù,
                                                                             //PoleSize urèuje poèet použitých dat v poli, od indexu 0. 
        {
            int i = 0; // hodnota pro cyklus pøístupové proomìnné do pole

            byte hodnotaCrc = 0x00; //pomocná promìnná pro výpoèet nového byte CRC;

            while (PoleSize > i) //cyklus pro pøístup do pole dat a použití jejich hodnot;
            {
                hodnotaCrc = CRC_compute(hodnotaCrc, PoleDat[i]); //volání funkce pro výpoèet hodnoty CRC_8;
                i++;
            }
            return hodnotaCrc;
        }
        public byte GetCRC_FromByteArray(byte[] PoleDat) //funkce pro získání hodnoty CRC_8, vstupní jsou data je pole bytù,
                                                         //funkce pøepoèítá celé pole, PoleDat.Length poèet bytù pole
        {
            return GetCRC_FromPartOfByteArray(PoleDat, PoleDat.Length); //použiti funkce, která vrací hodnoru CRC_8
        }

        /// <summary>
        /// Gives the same result as GetCRC_FromByteArray for the same bytes; an empty list gives 0.
        /// </summary>
        public byte GetCrc_FromByteList(List<byte> dataList)
        {
            int i = 0; // hodnota pro cyklus pøístupové proomìnné do pole

            byte hodnotaCrc = 0x00; //pomocná promìnná pro výpoèet nového byte CRC;

            while (dataList.Count > i) 
            {
                hodnotaCrc = CRC_compute(hodnotaCrc, dataList[i]); //volání funkce pro výpoèet hodnoty CRC_8;
                i++;
            }
            return hodnotaCrc;
        }
    }


    /// <summary>
    /// Bitwise CRC-16, most significant bit first, start value 0, no final XOR and no bit
    /// reflection.
    /// </summary>
    public class CRC_16
    {
        UInt16 GeneracniPolynom;//binární pøedpis generaèního polynomu
        byte numberofbit;//hodnotící promìnná poètu bitù ovìøovaného bytu

        public CRC_16(UInt16 GeneracniPolynom) //konstruktor pro nastavení generaèního polynomu
        {
            this.GeneracniPolynom = GeneracniPolynom; //v pamìti objektu si nastavení generátoru
            numberofbit = 0;//vynulování mìøítka bitù
        }
        public CRC_16()
        {
            GeneracniPolynom = DefaultCRCPolynom.CRC_16_polynom;
        }
        public void GeneracniPolynomRefresh(UInt16 GeneracniPolynom) //funkce pro zmìnu atributù generaèního polynomu v tøídì
        {
            this.GeneracniPolynom = GeneracniPolynom;
        }
        private UInt16 CRC_compute(UInt16 CRCremainder, byte InputData) //nonstatic
        {
            // The input byte goes into the high 8 bits. With polynomial 0x1021 and a remainder of
            // 0, input 0x01 gives 0x1021.
            CRCremainder = (UInt16)(CRCremainder ^ (UInt16)(InputData << 8));
            //pøedešlek pro CRC, ve kterém se bude uchovávat a pøesouvat po postupu CRC vytvoøeným promìnnou vstupních dat

            numberofbit = 8;//natavení poètu bitù pro následující cyklus

            while (numberofbit > 0) //tento výpoèet bude netržít, dokud se nevyèerpí bity pøímo na bytu
            {
                if ((CRCremainder & 0x8000) > 0)
                {
                    CRCremainder = (UInt16)((CRCremainder << 1) ^ (GeneracniPolynom));
                }
                else
                    CRCremainder <<= 1;
                numberofbit--;
            }
            return CRCremainder;
        }

        /// <summary>
        /// Same range rules as in CRC_8: zero or negative size gives 0, and a size past the array
        /// end throws.
        /// </summary>
        public UInt16 GetCRC_FromPartOfByteArray(byte[] PoleDat, int PoleSize) 
        {
            int i = 0; // hodnota pro cyklus pøístupové proomìnné do pole

            UInt16 hodnotaCrc = 0x0000; //pomocná promìnná pro výpoèet nového byte CRC;

            while (PoleSize > i) //cyklus pro pøístup do pole dat a použití jejich hodnot;
            {
                hodnotaCrc = CRC_compute(hodnotaCrc, PoleDat[i]); //volání funkce pro výpoèet hodnoty CRC_16;
                i++;
            }
            return hodnotaCrc;
        }
        public UInt16 GetCRC_FromByteArray(byte[] PoleDat) 
        {
            return GetCRC_FromPartOfByteArray(PoleDat, PoleDat.Length);
        }

        public UInt16 GetCrc_FromByteList(List<byte> dataList)
        {
            int i = 0; // hodnota pro cyklus pøístupové proomìnné do pole

            UInt16 hodnotaCrc = 0x0000; //pomocná promìnná pro výpoèet nového byte CRC;

            while (dataList.Count > i) //cyklus pro pøístup do pole dat a použití jejich hodnot;
            {
                hodnotaCrc = CRC_compute(hodnotaCrc, dataList[i]); //volání funkce pro výpoèet hodnoty CRC_16;
                i++;
            }
            return hodnotaCrc;
        }
    }
}
