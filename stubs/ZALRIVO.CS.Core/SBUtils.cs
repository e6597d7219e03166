// Stand-in for the maker's SBUtils library (ZALRIVO.CS.SBUtils), which can't be had: byte swaps, the PCD's
// FFP float format, bit and hex conversions and the loggers that the project calls.
using System;
using System.Buffers.Binary;
using System.Collections;
using System.Globalization;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;

namespace ZALRIVO.CS.SBUtils
{
    /// <summary>
    /// logger of the library: writes the type and the formatted message to the console
    /// </summary>
    public class SBLogger
    {
        public virtual void Log(LogMessageType iType, string iFormat, params object[] iArgs)
        {
            Console.WriteLine("{0}: {1}", iType, Format(iFormat, iArgs));
        }

        protected static string Format(string iFormat, object[] iArgs)
        {
            return (iArgs == null || iArgs.Length == 0) ? iFormat : string.Format(iFormat, iArgs);
        }
    }

    /// <summary>
    /// hands the library's log messages on to the core's logger
    /// </summary>
    public class LoggerProxy : SBLogger
    {
        private ILoader m_Loader;
        private ILogSource m_LogSource;

        public LoggerProxy(ILoader iLoader, ILogSource iLogSource)
        {
            m_Loader = iLoader;
            m_LogSource = iLogSource;
        }

        public override void Log(LogMessageType iType, string iFormat, params object[] iArgs)
        {
            m_Loader.Logger.Log(m_LogSource, iType, "{0}", Format(iFormat, iArgs));
        }
    }

    public static class Globals
    {
        private static readonly SBLogger m_Logger = new SBLogger();

        public static SBLogger Logger
        {
            get { return m_Logger; }
        }

        public static ushort SwapW(ushort iValue)
        {
            return BinaryPrimitives.ReverseEndianness(iValue);
        }

        public static uint SwapDw(uint iValue)
        {
            return BinaryPrimitives.ReverseEndianness(iValue);
        }
    }

    /// <summary>
    /// the PCD's FFP float: mantissa (24 bits, 0.5 &lt;= m &lt; 1) in bits 31-8, sign in bit 7,
    /// exponent excess 64 in bits 6-0; 0 is 0
    /// </summary>
    public static class PCDConv
    {
        public static uint PcdAToFFP(string iText, out int oExponent)
        {
            double lValue = double.Parse(iText, NumberStyles.Float, CultureInfo.InvariantCulture);
            oExponent = 0;
            if (lValue == 0)
            {
                return 0;
            }
            uint lSign = lValue < 0 ? 0x80U : 0U;
            lValue = Math.Abs(lValue);
            int lExponent = Math.ILogB(lValue) + 1;
            ulong lMantissa = (ulong)Math.Round(Math.ScaleB(lValue, 24 - lExponent));
            if (lMantissa == (1UL << 24))
            {
                lMantissa >>= 1;
                lExponent++;
            }
            if (lExponent < -64 || lExponent > 63)
            {
                throw new OverflowException("value out of the FFP range: " + iText);
            }
            oExponent = lExponent;
            return ((uint)lMantissa << 8) | lSign | (uint)(lExponent + 64);
        }

        public static float PcdFFPToIEEE(uint iFFP)
        {
            uint lMantissa = iFFP >> 8;
            if (lMantissa == 0)
            {
                return 0;
            }
            double lValue = Math.ScaleB(lMantissa, (int)(iFFP & 0x7F) - 64 - 24);
            return (float)((iFFP & 0x80) != 0 ? -lValue : lValue);
        }
    }

    public static class PcdUtils
    {
        /// <summary>
        /// bit i into byte i/8, bit i%8
        /// </summary>
        public static byte[] BitArrayToByteArray(BitArray iBits)
        {
            byte[] lBytes = new byte[(iBits.Length + 7) / 8];
            iBits.CopyTo(lBytes, 0);
            return lBytes;
        }
    }
}

namespace ZALRIVO.CS.SBUtils.Helpers
{
    public static class ByteHexConverter
    {
        public static byte[] HexToBytes(string iHex)
        {
            return Convert.FromHexString(iHex);
        }
    }
}
