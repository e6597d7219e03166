/*
 * Copies a controller's memory into files in the station's data directory on a background thread.
 * StartImportData stores the station and parameters and starts Execute on a new thread. Execute
 * builds connection data from the parameters and opens a master connection. It then reads
 * registers, timers and counters, flags, inputs and outputs, and finally data blocks and texts, in
 * that fixed order, and closes the connection. Each area becomes one file written by
 * WriteByteStream. Progress is published through a lock-guarded State that other threads poll.
 * StopImportData sets the terminate flag and waits for the thread to end.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.IO;
using System.Threading;

using ZALRIVO.CS.Core;
using ZALRIVO.CS.Core.Interfaces;
using ZALRIVO.CS.Core.Interfaces.Logger;
using ZALRIVO.CS.SBUtils;
using ZALRIVO.CS.SBUtils.Helpers;
using ZALRIVO.CS.SBMasterUtils;
using ZALRIVO.CS.SBMasterUtils.Interfaces;
using ZALRIVO.CS.SBMasterUtils.ClientsServerComm;

using ZALRIVO.CS.PcdWebServerSim;


namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    /// <summary>
    /// Класс предназначен для загрузки данных из ПЛК
    /// </summary>
    public class RemoteDataImporter : IDataImporter
    {
        /// <summary>
        /// Управление загрузки данных ИЗ ПЛК
        /// </summary>
        public EDataImportState State
        {
            get
            {
                // The lock is shared with the text State getter, so pollers on other threads see
                // each state change made by the import thread.
                lock (m_SynchObj)
                { return m_State; }
            }
            set
            {
                lock (m_SynchObj)
                { m_State = value; }
            }
        }

        /// <summary>
        /// Создать ДАННЫЕ ОТКРЫТИЯ ПЛК
        /// </summary>
        /// <returns>
        /// [к] ДАННЫЕ ОТКРЫТИЯ ПЛК
        /// </returns>
        protected PcdOpenData CreatePcdOpenData()
        {
            // A missing dictionary key throws KeyNotFoundException and a non-numeric value makes
            // int.Parse throw. Either one reaches Execute's catch and ends the import as Failed.
            PcdOpenData lPcdOpenData = new PcdOpenData();

            //  Устойоство подключения
            string lRemoteStation = m_Parameters["REMOTESTATION"];

            // Upper-casing makes the selector case-insensitive, so "tcpip" matches. An
            // unrecognised value matches no case and returns the object without any Init call.
            switch (lRemoteStation.ToUpper())
            {
                //  #1. TCP/IP
                case "TCPIP":
                    {
                            string lIpAddress = m_Parameters["IPADDRESS"];
                        int lTcpPort = int.Parse(m_Parameters["TCPPORT"]);
                        int lSBusStation = int.Parse(m_Parameters["SBUSSTATION"]);

                        lPcdOpenData.InitTcpIp(lIpAddress, lTcpPort, lSBusStation);
                    }
                    break;

                //  #2. FDL
                case "FDL":
                    {
                            string lIpAddress = m_Parameters["IPADDRESS"];
                        int lTcpPort = int.Parse(m_Parameters["TCPPORT"]);
                        int lFdlStation = int.Parse(m_Parameters["FDLSTATION"]);
                        int lSBusStation = int.Parse(m_Parameters["SBUSSTATION"]);

                        lPcdOpenData.InitFdl(lIpAddress, lTcpPort, lFdlStation, lSBusStation);
                    }
                    break;

                //  #3. SERIAL
                case "SERIAL":
                    {
                        string lSerialPort = m_Parameters["SERIALPORT"];
                        // Enum.Parse accepts either a member name or a numeric string and, in this
                        // overload, is case-sensitive.
                        BaudRates lBaudRates = (BaudRates)Enum.Parse(typeof(BaudRates), m_Parameters["BAUDRATES"]);
                        int lSBusStation = int.Parse(m_Parameters["SBUSSTATION"]);

                        lPcdOpenData.InitSerial(lSerialPort, lBaudRates, lSBusStation);
                    }
                    break;

                //  #4. USB
                case "USB":
                    {
                        int lSBusStation = int.Parse(m_Parameters["SBUSSTATION"]);

                        lPcdOpenData.InitUsb(lSBusStation);
                    }
                    break;

                //  #5. PCDOPENDATA
                case "PCDOPENDATA":
                    {
                        string lPcdOpenDataStr = m_Parameters["PCDOPENDATA"];
                        // Here the whole connection description comes as a hex string and is
                        // deserialised into the object instead of being built from separate
                        // parameters.
                        Byte[] lPcdOpenDataBytes = ByteHexConverter.HexToBytes(lPcdOpenDataStr);

                        ((CSerialize)lPcdOpenData).Deserialize(lPcdOpenDataBytes);
                    }
                    break;
            }

            return lPcdOpenData;
        }

        /// <summary>
        /// Записать массив байт в файл зтагрузки данных
        /// </summary>
        /// <param name="iFileName">
        /// [в] наименование файла данных
        /// </param>
        /// <param name="iBytes">
        /// [в] данные для записи
        /// </param>
        protected void WriteByteStream(String iFileName, Byte[] iBytes)
        {
            // FileMode.Create replaces any existing file of the same name, so each import
            // overwrites the previous one's files.
            String lPath = m_Station.DataDir + Path.DirectorySeparatorChar + iFileName;

            FileStream lFileStream = new FileStream(lPath, FileMode.Create, FileAccess.ReadWrite);
            BinaryWriter lBinaryWriter = new BinaryWriter(lFileStream);

            // The finally closes both writer and stream even if the write throws; the exception
            // still propagates to the caller.
            try
            {
                lBinaryWriter.Write(iBytes);
            }
            finally
            {
                lBinaryWriter.Close();
                lFileStream.Close();
            }
        }

        /// <summary>
        /// Преобразовать целочисленный массив в поток байт
        /// </summary>
        /// <param name="iIntArray">
        /// [в] целочисленный массив 
        /// </param>
        /// <returns>
        /// [к] поток байт
        /// </returns>
        protected Byte[] IntsToBytes(int[] iIntArray)
        {
            // Each int takes four bytes, so the output is four times the input length. Each value
            // goes through Globals.SwapDw before BitConverter.GetBytes, and its bytes land at
            // offset 4 × index. For example, three values produce 12 bytes, and the second one
            // occupies bytes 4–7.
            Byte[] lStreamBytes = new Byte[iIntArray.Length * 4];
            Int32 lPos = 0;

            foreach (int lInt in iIntArray)
            {
                UInt32 lLeInt = Globals.SwapDw((UInt32)lInt);

                Byte[] lAb = BitConverter.GetBytes(lLeInt);

                Array.Copy(lAb, 0, lStreamBytes, lPos, lAb.Length);
                lPos += 4;
            }

            return lStreamBytes;
        }

        /// <summary>
        /// Получить значения регистров
        /// </summary>
        /// <returns>
        /// [к] результат выполнения
        /// true  операция выполнена успешно
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadRegisters()
        {
            // Reading the single register 4096 probes the register count: if it succeeds, 16384
            // registers are read, otherwise 4096. The probe's catch swallows every exception. A
            // failure in the full read propagates to Execute.
            bool lMoreThan4KRegisters = false;

            // Для устройств, имеющих меньше 4K регистров второй вызов закончится ошибкой
            try
            {
                m_SBMasterConnection.PcdRdRTC('R', 4096, 1);
                lMoreThan4KRegisters = true;
            }
            catch
            {
            }

            Int32 lRegCnt = 4096;

            if (lMoreThan4KRegisters)
            {
                lRegCnt = 16384;
            }
            Int32[] lRegValues = m_SBMasterConnection.PcdRdRTC('R', 0, lRegCnt);

            Byte[] lBytes = IntsToBytes(lRegValues);

            WriteByteStream("R00001", lBytes);

            return true;
        }

        /// <summary>
        /// Получить значия таймеров и счетчиков
        /// </summary>
        /// <returns>
        /// [к] результат выполнения
        /// true  операция выполнена
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadTimerCounters()
        {
            // The count is fixed at 1600 values from area 'C' with no probing, unlike registers
            // and inputs/outputs.
            Int32 lTimerCount = 1600;

            Int32[] lTimerCounters = m_SBMasterConnection.PcdRdRTC('C', 0, lTimerCount);

            Byte[] lBytes = IntsToBytes(lTimerCounters);

            WriteByteStream("TC0001", lBytes);

            return true;
        }

        /// <summary>
        /// Получить флаги
        /// </summary>
        /// <returns>
        /// true  операция выполнена
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadFlags()
        {
            // The flag count is fixed at 8192 bits, which PcdUtils packs into bytes before
            // writing.
            int lMaxCount = 8192;

            BitArray lBtArray = m_SBMasterConnection.PcdRdIOF('F', 0, lMaxCount);

            Byte[] lBytes = PcdUtils.BitArrayToByteArray(lBtArray);

            WriteByteStream("F0001", lBytes);

            return true;
        }

        /// <summary>
        /// Получить входы и выходы
        /// </summary>
        /// <returns>
        /// [к] результат выполнения
        /// true  операция выполнена
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadIOs()
        {
            //  Для моделей PCD PCD3.H20P  и PCD2.H22P вторая адрессная область заканчивается на 4K входов/щыходов 
            //  Для остальных указанная адрессная область принадлжит 8K входам/выходам
            int lMaxCount = 8192;
            // The loop probes the last address of the current count and halves the count after
            // each failure. For example, a device with 4096 inputs/outputs fails at 8191 and
            // succeeds at 4095, so 4096 are read. If every probe fails, the count drops to 0.
            bool lResult = false;

            while (lMaxCount > 0 && !lResult)
            {
                try
                {
                    m_SBMasterConnection.PcdRdIOF('I', lMaxCount - 1, 1);
                    lResult = true;
                }
                catch
                {
                    lMaxCount = lMaxCount >> 1;
                }
            }

            BitArray lBtArray = m_SBMasterConnection.PcdRdIOF('I', 0, lMaxCount);
            Byte[] lBytes = PcdUtils.BitArrayToByteArray(lBtArray);
            WriteByteStream("IO0001", lBytes);

            return true;
        }

        /// <summary>
        /// Получить тексты
        /// </summary>
        /// <param name="iTextNumber">
        /// [в]  номер текста
        /// </param>
        /// <param name="iSize">
        /// [в] размер текста в байтах
        /// </param>
        /// <returns>
        /// [к] результат выполнения
        /// true  операция выполнена
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadText(Int32 iTextNumber, Int32 iSize)
        {
            try
            {
                // A failed text read is logged as a warning and not rethrown, so one bad text does
                // not stop the scan. The file name is "X" plus the number, for example "X12".
                Byte[] lBytes = m_SBMasterConnection.PcdRdTextChar(iTextNumber, 0, iSize);

                WriteByteStream("X" + iTextNumber, lBytes);
            }
            catch (Exception ex)
            {
                m_Station.StationContext.Log(LogMessageType.Warning, string.Format("Failed to read text (number={0}, size={1}, error={2})", iTextNumber, iSize, ex));
            }

            return true;
        }

        /// <summary>
        /// Получить значения блоков данных
        /// </summary>
        /// <param name="iDBNumber">
        /// [в] номер блока данных
        /// </param>
        /// <param name="iSize">
        /// [в] размер блока данных
        /// </param>
        /// <returns>
        /// [к] результат выполнения
        /// true  операция выполнена
        /// false операция выполнена с ошибками
        /// </returns>
        protected bool ReadDB(Int32 iDBNumber, Int32 iSize)
        {
            try
            {
                // The size is passed as the item count. Each item becomes four bytes through
                // IntsToBytes, in a file such as "DB7". Failures are logged and swallowed like
                // text reads.
                Int32[] lIntArray = m_SBMasterConnection.PcdRdDBItem(iDBNumber, 0, iSize);

                Byte[] lBytes = IntsToBytes(lIntArray);

                WriteByteStream("DB" + iDBNumber, lBytes);
            }
            catch (Exception ex)
            {
                m_Station.StationContext.Log(LogMessageType.Warning, string.Format("Failed to read db (number={0}, size={1}, error={2})", iDBNumber, iSize, ex));
            }

            return true;
        }

        /// <summary>
        /// Получить текста и данные блоков
        /// </summary>
        /// <returns>
        /// [к] результат загрузки
        /// true  успешно
        /// false ошибки загрузки
        /// </returns>
        protected bool ReadDBsTexts()
        {
            // Block numbers are scanned in batches of 32, starting at 0,32,… and ending with i =
            // 8160. For that last batch 8192 ≥ 8191, so the count becomes 8190 − 8160 = 30, and
            // numbers 0 to 8189 are covered.
            for (int i = 0; i < 8191; i += 32)
            {
                int lAsk = 32;

                if ((i + 32) >= 8191)
                {
                    lAsk = 8190 - i;
                }

                // Text sizes and data-block sizes each have their own try block, so a failed size
                // query skips only that area for this batch.
                try
                {
                    Int32[] TextSizes = m_SBMasterConnection.PcdRdBlockSize('E', i, lAsk);

                    for(int j = 0; j < TextSizes.Length; j++)
                    {
                        // A size of 0 or 0xFFFFFF skips the entry; any other value is read with
                        // that size, and the entry's number is batch start plus offset.
                        switch (TextSizes[j])
                        {
                            case 0:
                                continue;

                            case 0xFFFFFF:
                                continue;

                            default:
                                ReadText(i + j, TextSizes[j]);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Station.StationContext.Log(LogMessageType.Warning, string.Format("Failed to read text sizes (number={0}, error={1})", i, ex));
                }

                try
                {
                    Int32[] lDbSizes = m_SBMasterConnection.PcdRdBlockSize('D', i, lAsk);

                    for (int j = 0; j < lDbSizes.Length; j++)
                    {
                        switch (lDbSizes[j])
                        {
                            case 0:
                                continue;

                            case 0xFFFFFF:
                                continue;

                            default:
                                ReadDB(i + j, lDbSizes[j]);
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Station.StationContext.Log(LogMessageType.Warning, string.Format("Failed to read db sizes (number={0}, error={1})", i, ex));
                }
                // The terminate flag is checked once per batch, so a stop request takes effect
                // after the current batch's reads finish.
                if (m_Terminate)
                {
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Выполнить операции связанные с загрузкой данных
        /// </summary>
        protected void Execute()
        {
            // Stays false until a step returns, so it only matters for the final state when the
            // loop ends without an exception.
            bool lSuccess = false;

            try
            {
                // Установка соединения с ПЛК, чтение данных. 
                // Закрытие соединения

                PcdOpenData lPcdOpenData = CreatePcdOpenData();

                IStationContext lStationContext = m_Station.StationContext;
                ISBMasterServer lSBMasterServer = lStationContext.Loader.GetComponentByInterface(typeof(ISBMasterServer)) as ISBMasterServer;
                LoggerProxy lLogger = new LoggerProxy(lStationContext.Loader, lStationContext.LogSource);

                // The client and connection are kept in fields because the Read methods use the
                // connection directly.
                m_SBMasterClient = new SBMasterLocalClient(lSBMasterServer, lLogger);
                m_SBMasterConnection = m_SBMasterClient.GetConnection();
                m_SBMasterConnection.PcdComOpen(lPcdOpenData, 0);

                try
                {
                    // The five steps run in this fixed order, and State is set before each one so
                    // pollers see the step in progress. Every Read method returns true or throws.
                    // A throw skips the remaining steps, passes through the finally below, and
                    // lands in the outer catch.
                    for (int i = 0; i <= 4; ++i)
                    {
                        switch (i)
                        {
                            // 1. Регистры
                            case 0:
                                State = EDataImportState.ReadRegisters;
                                lSuccess = ReadRegisters();
                                break;

                            // 2. Таймеры и счетчики
                            case 1:
                                State = EDataImportState.ReadTCs;
                                lSuccess = ReadTimerCounters();
                                break;

                            // 3. Флаги
                            case 2:
                                State = EDataImportState.ReadFlags;
                                lSuccess = ReadFlags();
                                break;

                            // 4. Входы и выходы
                            case 3:
                                State = EDataImportState.ReadIOs;
                                lSuccess = ReadIOs();
                                break;

                            // 5. Данные блоков и тексты
                            case 4:
                                State = EDataImportState.ReadDBsTexts;
                                lSuccess = ReadDBsTexts();
                                break;
                        }

                        if (!lSuccess)
                        {
                            break;
                        }

                        if (m_Terminate)
                        {
                            break;
                        }
                    }
                }
                finally
                {
                    // The connection is closed even when a step throws. If closing itself throws,
                    // the outer catch records the import as Failed.
                    State = EDataImportState.ClosingConnection;
                    m_SBMasterConnection.PcdComClose(0);
                }

                // Дошли до конца или нет?
                if (m_Terminate)
                {
                    // Termination is checked first, so a stop request reports Aborted even if
                    // every step that ran succeeded.
                    State = EDataImportState.Aborted;
                }
                else if (lSuccess)
                {
                    State = EDataImportState.Finished;
                }
                else
                {
                    State = EDataImportState.Failed;
                }
            }
            catch (Exception ex)
            {
                // Every exception ends here, including bad parameters from CreatePcdOpenData and a
                // failed open. The import ends as Failed after a logged warning.
                m_Station.StationContext.Log(LogMessageType.Warning, string.Format("Failed to import data (error={0})", ex));
                State = EDataImportState.Failed;
            }
        }

        #region Реализация интерфейса IDataImporter

        /// <summary>
        /// The terminate flag is reset before the thread starts, so a flag left from an earlier
        /// stop does not end the new run immediately.
        /// </summary>
        void IDataImporter.StartImportData(IStation iStation, Dictionary<string, string> iParameters)
        {
            m_Station = iStation;
            m_Parameters = iParameters;
            m_Terminate = false;
            m_ImportThread = new Thread(Execute);
            m_ImportThread.Start();
        }

        void IDataImporter.StopImportData()
        {
            // Join blocks until Execute returns. Any reads already in progress finish first,
            // because the flag is only checked between steps and batches. Calling this before
            // StartImportData throws NullReferenceException, since no thread exists yet.
            m_Terminate = true;

            m_ImportThread.Join();

            // The thread has ended by now, so only a state other than Finished or Failed is
            // overwritten, with Aborted.
            if ((EDataImportState.Finished != State) && (EDataImportState.Failed != State))
            {
                State = EDataImportState.Aborted;
            }
        }

        string IDataImporter.State
        {
            get
            {
                lock (m_SynchObj)
                {
                    // Maps each known state to a display string; any other value, including one
                    // never assigned, gives the "unknown" text.
                    switch (m_State)
                    {
                        case EDataImportState.EstablishingConnection:
                            return "establishing connection";

                        case EDataImportState.ReadRegisters:
                            return "read registers";

                        case EDataImportState.ReadTCs:
                            return "read timers and counters";

                        case EDataImportState.ReadFlags:
                            return "read flags";

                        case EDataImportState.ReadIOs:
                            return "read input and outputs";

                        case EDataImportState.ReadDBsTexts:
                            return "read datablocks and texts";

                        case EDataImportState.ClosingConnection:
                            return "closing connection";

                        case EDataImportState.Finished:
                            return "data import finished";

                        case EDataImportState.Aborted:
                            return "data import aborted";

                        case EDataImportState.Failed:
                            return "data imiport failed";
                    }

                    return "unknown data import state";
                }
            }
        }

        bool IDataImporter.Finished
        {
            get
            {
                // True for the three states that Execute or StopImportData set when work has
                // ended.
                return (EDataImportState.Finished == m_State) || (EDataImportState.Failed == m_State) || (EDataImportState.Aborted == m_State);
            }
        }
        #endregion

        #region Закрытые поля

        /// <summary>
        /// Guards m_State for the State accessors, shared between the import thread and callers.
        /// </summary>
        private object m_SynchObj = new object();
        /// <summary>
        /// Written by the caller's thread in Start and Stop, and read by the import thread between
        /// steps and batches.
        /// </summary>
        private Boolean m_Terminate;
        private Thread m_ImportThread;
        private Dictionary<String, String> m_Parameters;
        private IStation m_Station;
        private SBMasterLocalClient m_SBMasterClient;
        private SBMasterConnection m_SBMasterConnection;
        private EDataImportState m_State;

        #endregion
    }
}
