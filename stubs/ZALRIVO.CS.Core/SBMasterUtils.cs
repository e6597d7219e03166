// Stand-in for the maker's SBMasterUtils library (ZALRIVO.CS.SBMasterUtils) and for the core's S-Bus master
// server. The device, a PCD on the S-Bus, is not rebuilt: SBMasterServer holds one in-memory PCD image, empty
// at start and public so that it can be filled, and every connection answers from it, whatever channel its
// open data names.
// PcdOpenData's own plain serialized form (Deserialize): the ASCII text of a channel and the values of its
// Init call, separated by ';': "TCPIP;127.0.0.1;5050;1", "FDL;127.0.0.1;5050;3;1", "SERIAL;COM1;B9600;1",
// "USB;1".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZALRIVO.CS.Core.Interfaces.Component;
using ZALRIVO.CS.Core.Interfaces.Loader;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.SBMasterUtils.Interfaces;
using ZALRIVO.CS.SBUtils;

namespace ZALRIVO.CS.SBMasterUtils
{
    public enum BaudRates
    {
        B1200 = 1200,
        B2400 = 2400,
        B4800 = 4800,
        B9600 = 9600,
        B19200 = 19200,
        B38400 = 38400,
        B57600 = 57600,
        B115200 = 115200
    }

    public abstract class CSerialize
    {
        public abstract void Deserialize(byte[] iBytes);
    }

    /// <summary>
    /// the data a connection to a PCD is opened with
    /// </summary>
    public class PcdOpenData : CSerialize
    {
        private string m_Description;

        public bool IsInitialized
        {
            get { return m_Description != null; }
        }

        public void InitTcpIp(string iIpAddress, int iTcpPort, int iSBusStation)
        {
            m_Description = string.Format("TCPIP {0}:{1} S-Bus station {2}", iIpAddress, iTcpPort, iSBusStation);
        }

        public void InitFdl(string iIpAddress, int iTcpPort, int iFdlStation, int iSBusStation)
        {
            m_Description = string.Format("FDL {0}:{1} FDL station {2} S-Bus station {3}", iIpAddress, iTcpPort, iFdlStation, iSBusStation);
        }

        public void InitSerial(string iSerialPort, BaudRates iBaudRate, int iSBusStation)
        {
            m_Description = string.Format("SERIAL {0} {1} S-Bus station {2}", iSerialPort, iBaudRate, iSBusStation);
        }

        public void InitUsb(int iSBusStation)
        {
            m_Description = string.Format("USB S-Bus station {0}", iSBusStation);
        }

        public override void Deserialize(byte[] iBytes)
        {
            string[] lFields = Encoding.ASCII.GetString(iBytes).Split(';');
            switch (lFields[0].ToUpper())
            {
                case "TCPIP":
                    InitTcpIp(lFields[1], int.Parse(lFields[2]), int.Parse(lFields[3]));
                    break;
                case "FDL":
                    InitFdl(lFields[1], int.Parse(lFields[2]), int.Parse(lFields[3]), int.Parse(lFields[4]));
                    break;
                case "SERIAL":
                    InitSerial(lFields[1], (BaudRates)Enum.Parse(typeof(BaudRates), lFields[2]), int.Parse(lFields[3]));
                    break;
                case "USB":
                    InitUsb(int.Parse(lFields[1]));
                    break;
                default:
                    throw new FormatException("unknown channel in PCD open data: " + lFields[0]);
            }
        }

        public override string ToString()
        {
            return m_Description;
        }
    }

    /// <summary>
    /// the memory of one PCD
    /// </summary>
    public class PcdImage
    {
        public int[] Registers { get; } = new int[16384];
        public int[] TimersCounters { get; } = new int[1600];
        public BitArray Flags { get; } = new BitArray(8192);
        public BitArray InputsOutputs { get; } = new BitArray(8192);
        public Dictionary<int, byte[]> Texts { get; } = new Dictionary<int, byte[]>();
        public Dictionary<int, int[]> DataBlocks { get; } = new Dictionary<int, int[]>();
    }

    /// <summary>
    /// the core's S-Bus master server, with its one PCD
    /// </summary>
    public class SBMasterServer : AComponent, ISBMasterServer
    {
        private PcdImage m_Pcd = new PcdImage();

        public SBMasterServer()
            : base("ZALRIVO.CS.SBMasterServer", "S-Bus Master Server", 0, true, false)
        {
        }

        public PcdImage Pcd
        {
            get { return m_Pcd; }
        }

        protected override void DoStart(ILoader iLoader)
        {
        }

        protected override void DoStop()
        {
        }
    }

    /// <summary>
    /// a connection to the PCD of the server
    /// </summary>
    public class SBMasterConnection
    {
        private ISBMasterServer m_Server;
        private SBLogger m_Logger;
        private PcdImage m_Pcd;

        public SBMasterConnection(ISBMasterServer iServer, SBLogger iLogger)
        {
            m_Server = iServer;
            m_Logger = iLogger;
        }

        public void PcdComOpen(PcdOpenData iOpenData, int iChannel)
        {
            if (m_Server == null)
            {
                throw new InvalidOperationException("no S-Bus master server");
            }
            if (!iOpenData.IsInitialized)
            {
                throw new ArgumentException("no connection data to open");
            }
            m_Pcd = m_Server.Pcd;
            m_Logger.Log(LogMessageType.Network, "PCD connection opened: {0}", iOpenData);
        }

        public void PcdComClose(int iChannel)
        {
            m_Pcd = null;
        }

        public int[] PcdRdRTC(char iType, int iAddress, int iCount)
        {
            switch (iType)
            {
                case 'R':
                    return Read(Pcd.Registers, iAddress, iCount);
                case 'T':
                case 'C':
                    return Read(Pcd.TimersCounters, iAddress, iCount);
                default:
                    throw new ArgumentException("unknown media type: " + iType);
            }
        }

        public BitArray PcdRdIOF(char iType, int iAddress, int iCount)
        {
            BitArray lSource;
            switch (iType)
            {
                case 'F':
                    lSource = Pcd.Flags;
                    break;
                case 'I':
                case 'O':
                    lSource = Pcd.InputsOutputs;
                    break;
                default:
                    throw new ArgumentException("unknown media type: " + iType);
            }
            CheckRange(lSource.Length, iAddress, iCount);
            BitArray lBits = new BitArray(iCount);
            for (int i = 0; i < iCount; i++)
            {
                lBits[i] = lSource[iAddress + i];
            }
            return lBits;
        }

        public byte[] PcdRdTextChar(int iTextNumber, int iOffset, int iCount)
        {
            return Read(Pcd.Texts[iTextNumber], iOffset, iCount);
        }

        public int[] PcdRdDBItem(int iDBNumber, int iOffset, int iCount)
        {
            return Read(Pcd.DataBlocks[iDBNumber], iOffset, iCount);
        }

        /// <summary>
        /// sizes of the texts ('E': characters) or data blocks ('D': items) from iFirst on; 0 for one that is not there
        /// </summary>
        public int[] PcdRdBlockSize(char iType, int iFirst, int iCount)
        {
            int[] lSizes = new int[iCount];
            for (int i = 0; i < iCount; i++)
            {
                byte[] lText;
                int[] lDB;
                if (iType == 'E')
                {
                    lSizes[i] = Pcd.Texts.TryGetValue(iFirst + i, out lText) ? lText.Length : 0;
                }
                else if (iType == 'D')
                {
                    lSizes[i] = Pcd.DataBlocks.TryGetValue(iFirst + i, out lDB) ? lDB.Length : 0;
                }
                else
                {
                    throw new ArgumentException("unknown block type: " + iType);
                }
            }
            return lSizes;
        }

        private PcdImage Pcd
        {
            get
            {
                if (m_Pcd == null)
                {
                    throw new InvalidOperationException("connection not open");
                }
                return m_Pcd;
            }
        }

        private static void CheckRange(int iLength, int iAddress, int iCount)
        {
            if (iAddress < 0 || iCount < 0 || iAddress + iCount > iLength)
            {
                throw new ArgumentOutOfRangeException("iAddress", string.Format("read of {0} from {1} past the end ({2})", iCount, iAddress, iLength));
            }
        }

        private static T[] Read<T>(T[] iSource, int iAddress, int iCount)
        {
            CheckRange(iSource.Length, iAddress, iCount);
            T[] lResult = new T[iCount];
            Array.Copy(iSource, iAddress, lResult, 0, iCount);
            return lResult;
        }
    }
}

namespace ZALRIVO.CS.SBMasterUtils.ClientsServerComm
{
    public class SBMasterLocalClient
    {
        private ISBMasterServer m_Server;
        private SBLogger m_Logger;

        public SBMasterLocalClient(ISBMasterServer iServer, SBLogger iLogger)
        {
            m_Server = iServer;
            m_Logger = iLogger;
        }

        public SBMasterConnection GetConnection()
        {
            return new SBMasterConnection(m_Server, m_Logger);
        }
    }
}

namespace ZALRIVO.CS.SBMasterUtils.Interfaces
{
    public interface ISBMasterServer
    {
        PcdImage Pcd { get; }
    }
}
