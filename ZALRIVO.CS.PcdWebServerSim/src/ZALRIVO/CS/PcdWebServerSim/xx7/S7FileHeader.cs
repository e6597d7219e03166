/*
 * Wraps the 36-byte header of a DB file, read from a stream or passed in as an array, and exposes
 * its validity check, block number and data length.
 */
using System;
using System.IO;
using System.Net;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class S7FileHeader
    {
        public const int cHeaderSize = 36;
        private byte[] m_Buffer;
        private bool m_LittleEndian;

        public S7FileHeader(byte[] iArray, bool iLittleEndian)
        {
            m_LittleEndian = iLittleEndian;
            m_Buffer = iArray;
        }

        public S7FileHeader(System.IO.FileStream iStream, bool iLittleEndian)
        {
            m_LittleEndian = iLittleEndian;
            iStream.Seek(0, SeekOrigin.Begin);
            m_Buffer = new byte[cHeaderSize];
            iStream.Read(m_Buffer, 0, cHeaderSize);
        }

        public bool IsValid()
        {
            bool lResult = true;

            // Valid only when bytes 0 and 1 are both 0x70 and byte 4 is 0x05.
            if (0x70 != m_Buffer[0] || 0x70 != m_Buffer[1]) lResult = false;
            if (0x05 != m_Buffer[4]) lResult = false;

            return lResult;
        }

        public int BausteinNumber()
        {
            byte[] lByteAry = new byte[4];
            //DB Number is big-endian 16bit
            lByteAry[0] = m_Buffer[7];
            lByteAry[1] = m_Buffer[6];
            // Byte 7 becomes the low byte and byte 6 the next one, so on a little-endian host the
            // values 0x00 and 0x0C at positions 6 and 7 give 12.
            int lResult = BitConverter.ToInt32(lByteAry, 0);
            return lResult;
        }

        public int DBLength
        {
            get
            {
                ushort lResult = BitConverter.ToUInt16(m_Buffer, 34);
                if (m_LittleEndian)
                {
                    // Bytes 34 and 35 are read in host order and, with the flag set, swapped on a
                    // little-endian host: 0x01, 0x00 reads as 1 and becomes 256.
                    lResult = (ushort)IPAddress.NetworkToHostOrder((short)lResult);
                }
                return (int)lResult;
            }
        }

        public bool IsLittleEndian
        {
            get
            {
                return m_LittleEndian;
            }
        }
    }
}
