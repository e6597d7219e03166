using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    /// <summary>
    /// Класс обработчика распознаных текстов
    /// </summary>
    public class ParserContext : IParserContext
    {
        #region Константы верхних границ

        /// <summary>
        /// Максимальная глубина рекурсии разбора инклудов
        /// </summary>
        private const int cMaxIncludeLevels = 4;
        /// <summary>
        /// Стартовый уровень инклудов
        /// </summary>
        private const int cStartLevel = 0;

        /// <summary>
        /// Максимальный размер результурующего тектса
        /// </summary>
        private const int cTextMaxSize = 63;

        #endregion

        #region Данные, относящиеся к уровню включения (инклуды)

        /// <summary>
        /// Класс, в котором хранятся переменные, связанные с одним
        /// уровнем включений
        /// </summary>
        private class IncludeLevelData
        {
            /// <summary>
            /// Позиция текущего символа результирующего текста,
            /// соответствующая обработаннему полностью исходному тексту
            /// </summary>
            private int m_RdIndex;

            /// <summary>
            /// Текущий формат вывода
            /// </summary>
            private IOutputFormat m_CurrentOutputFormats = new OutputFormat();

            /// <summary>
            /// Текст, который необходимо распознать
            /// </summary>
            private string m_Text = string.Empty;

            /// <summary>
            /// Пустой конструктор для заполнений структуры без инициализации
            /// </summary>
            public IncludeLevelData()
            {
            }
            /// <summary>
            /// Конструктор и инициализацией
            /// </summary>
            /// <param name="iText">текст</param>
            public IncludeLevelData(string iText)
            {
                m_Text = iText;
            }

            /// <value>Позиция текущего символа результурующего текста, соответствующая обработанному исходному тексту полностью</value>
            public int RdIndex
            {
                get { return m_RdIndex; }
                set { m_RdIndex = value; }
            }

            /// <value>Распознаваемый текст</value>
            public string Text
            {
                get { return m_Text; }
            }

            /// <value>Формат вывода</value>
            public IOutputFormat OutputFormat
            {
                get { return m_CurrentOutputFormats; }
                set { m_CurrentOutputFormats = value; }
            }
        }
        
        /// <summary>
        /// Текущий уровень включений
        /// </summary>
        private int m_CurrentIncludeLevel = -1;

        /// <summary>
        /// Five slots, levels 0 to 4. IncludePossible stops BeginIncludeText at level 4, the last
        /// index.
        /// </summary>
        private IncludeLevelData[] m_IncludeLevelData = new IncludeLevelData[cMaxIncludeLevels + 1];

        #endregion

        #region Данные, которые относятся к верхнему уровне включения

        /// <summary>
        /// Текст после распознания и опустошения
        /// используеться только на верхнем уровне включения
        /// </summary>
        private StringBuilder m_InterpretedText = new StringBuilder();

        /// <summary>
        /// Формат выовда используемый как результат совместного рекурсивного
        /// распознания
        /// used only for toplevel text
        /// </summary>
        private OutputFormatStorage m_OutputFormatStorage = new OutputFormatStorage();

        /// <summary>
        /// Стринга для ошибки распознания, содержит пустую стрингу в
        /// случае успешного распознания
        /// </summary>
        private string m_Error = string.Empty;

        /// <summary>
        /// Объект интерфейса доступа к ПДП
        /// </summary>
        protected IMemoryBase<PdpClassic, PdpValueClassic> m_MemoryBase;

        #endregion        

        #region конструкторы
        
        /// <summary>
        /// Конструктор, инициализируюший класс
        /// </summary>
        /// <param name="iMemoryBase">объект доступа к регистрам</param>
        public ParserContext(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase)
        {
            m_MemoryBase = iMemoryBase;
            for (int i = 0; i < m_IncludeLevelData.Length; i++)
            {
                // Every slot is filled so that level 0 reads work before the first
                // BeginIncludeText.
                m_IncludeLevelData[i] = new IncludeLevelData();
            }
        }
        #endregion

        #region свойства доступа к текущему контексту распознавания
        /// <summary>
        /// Может ли управлять выводом тэга в текущем контексте
        /// </summary>
        private bool m_HandleOutputFormatTextLocal = false;

        /// <summary>
        /// Может ли управлять выводом тэга
        /// </summary>
        public bool HandleOutputFormatTextLocal
        {
            get
            {
                return this.m_HandleOutputFormatTextLocal;
            }
            set
            {
                this.m_HandleOutputFormatTextLocal = value;
            }
        }
        
        /// <summary>
        /// Формат выывода текущего инклуда
        /// </summary>
        public IOutputFormat OutputFormat
        {
            get
            {
                // Unless local handling is on, every include level reads and writes the level 0
                // format. Nested texts then share and change one format.
                int lIncludeLevel = (this.m_HandleOutputFormatTextLocal)? m_CurrentIncludeLevel:cStartLevel;
                // A clone is returned so callers cannot change the stored format without going
                // through the setter.
                Object cloneObj = ((ICloneable)(m_IncludeLevelData[lIncludeLevel].OutputFormat)).Clone();
                return cloneObj as IOutputFormat;
            }
            set
            {
                int lIncludeLevel = (this.m_HandleOutputFormatTextLocal) ? m_CurrentIncludeLevel : cStartLevel;
                m_IncludeLevelData[lIncludeLevel].OutputFormat = value;
            }
        }
        /// <summary>
        /// Позиция текущего символа результурующего текста, соответствующая обработанному исходному тексту полностью
        /// </summary>
        public int RdIndex
        {
            get { return m_IncludeLevelData[m_CurrentIncludeLevel].RdIndex; }
            set { m_IncludeLevelData[m_CurrentIncludeLevel].RdIndex = value; }
        }

        /// <summary>
        /// Возвращает текст, который распознается
        /// </summary>
        public string Text
        {
            get
            {
                return m_IncludeLevelData[m_CurrentIncludeLevel].Text;
            }
        }

        /// <summary>
        /// текущий уровень entitys
        /// </summary>
        public int IncludeLevel
        {
            get { return m_CurrentIncludeLevel; }
        }

        /// <summary>
        /// Вожможно ли вложение для пользовательских текстов
        /// </summary>
        public bool IncludePossible
        {
            get { return m_CurrentIncludeLevel < cMaxIncludeLevels; }
        }
       
        /// <summary>
        /// Возвращает распозннанный текст
        /// </summary>
        public StringBuilder InterpretedText
        {
            get { return m_InterpretedText; }
        }

        /// <summary>
        /// Возвращает true, если распознание неуспешно
        /// </summary>
        public bool IsFailed
        {
            get { return m_Error != String.Empty; }
        }

        /// <summary>
        /// Описание ошибки
        /// </summary>
        public string Error
        {
            get { return m_Error; }
        }

        #endregion

        #region Позволяют получить значения данных ПЛК, вернут нужный тип данных
        /// <summary>
        /// Вывод символа в результурующий текст
        /// </summary>
        /// <param name="iChar">выводимый символ</param>
        public void Append(char iChar)
        {
            // The limit is 63 characters. When exceeded, nothing is appended and the error is set,
            // but later calls still run.
            if (InterpretedText.Length + 1 > cTextMaxSize)
            {
                Failed("text size limited");
                return;
            }
            InterpretedText.Append(iChar);
        }

        public void Append(string iString)
        {
            // The whole string is rejected if it does not fit; no part is written. Example: length
            // 60 plus a 4-character string is 64, which is over 63.
            if (InterpretedText.Length + iString.Length > cTextMaxSize)
            {
                Failed("text size limited");
                return;
            }
            InterpretedText.Append(iString);
        }

        /// <summary>
        /// Прочитать текст из ПДП, в случае ошибки возвращает пустую стрингу
        /// </summary>
        /// <param name="iTextNr">номер текста</param>
        /// <returns>текст из ПДП</returns>
        public string ReadText(uint iTextNr)
        {
            // The text number goes into the DBNumber argument with offset 0. This matches the
            // Texts area layout from PdpClassic.ParseTextAddress.
            PdpClassic lPdp = new PdpClassic(PdpClassic.EArea.Texts, 0, iTextNr, 1, PdpClassic.EFormat.Text);
            Database<PdpClassic, PdpValueClassic> lDatabase = m_MemoryBase.GetDatabase();
            PdpValueClassic lPdpv = lDatabase.ReadPDP(lPdp);
            String lString = (String)lPdpv.Value;

            return lString;
        }

        /// <summary>
        /// Прочитать номер регистра
        /// </summary>
        /// <param name="iNumber">номер регистра</param>
        /// <returns>значение регистра</returns>
        public int ReadRegister(uint iNumber)
        {
            PdpClassic lPdp = new PdpClassic(PdpClassic.EArea.Registers, iNumber, 0, 1, PdpClassic.EFormat.Decimal_Signed);
            Database<PdpClassic, PdpValueClassic> lDatabase = m_MemoryBase.GetDatabase();
            PdpValueClassic lPdpv = lDatabase.ReadPDP(lPdp);
            // Value is unboxed as uint first because a boxed uint cannot be unboxed straight to
            // int. The cast then reinterprets the bits, so 0xFFFFFFFF comes back as -1.
            int lResult = (int)(uint)lPdpv.Value;
            
            return lResult;
        }

        /// <summary>
        /// Читает счетчик
        /// </summary>
        /// <param name="iNumber">номер счетчика</param>
        /// <returns>значение счетчика</returns>
        public int ReadTC(uint iNumber)
        {
            PdpClassic lPdp = new PdpClassic(PdpClassic.EArea.Counters, iNumber, 0, 1, PdpClassic.EFormat.Decimal_Signed);
            Database<PdpClassic, PdpValueClassic> lDatabase = m_MemoryBase.GetDatabase();
            PdpValueClassic lPdpv = lDatabase.ReadPDP(lPdp);
            int lResult = (int)(uint)lPdpv.Value;
            
            return lResult;
        }

        /// <summary>
        /// Читает значение флага
        /// </summary>
        /// <param name="iNumber">номер флага</param>
        /// <returns>значение флага</returns>
        public bool ReadFlag(uint iNumber)
        {
            PdpClassic lPdp = new PdpClassic(PdpClassic.EArea.Flags, iNumber, 0, 1, PdpClassic.EFormat.Binary);
            Database<PdpClassic, PdpValueClassic> lDatabase = m_MemoryBase.GetDatabase();
            PdpValueClassic lPdpv = lDatabase.ReadPDP(lPdp);
            uint lUInt = (uint)lPdpv.Value;
            // Any nonzero value counts as set.
            bool lResult = lUInt == 0 ? false : true;
            
            return lResult;
        }

        /// <summary>
        /// Читает значение входа/выхода
        /// </summary>
        /// <param name="iNumber">номер входа/выхода</param>
        /// <returns>значение входа/выхода</returns>
        public bool ReadIO(uint iNumber)
        {
            // This reads only the Inputs area, even though the address also names outputs.
            PdpClassic lPdp = new PdpClassic(PdpClassic.EArea.Inputs, iNumber, 0, 1, PdpClassic.EFormat.Binary);
            Database<PdpClassic, PdpValueClassic> lDatabase = m_MemoryBase.GetDatabase();
            PdpValueClassic lPdpv = lDatabase.ReadPDP(lPdp);
            uint lUInt = (uint)lPdpv.Value;
            bool lResult = lUInt == 0 ? false : true;
            
            return lResult;
        }
        #endregion

        #region Позволяют получить выполнить распознание вложенного текста
        /// <summary>
        /// Включить новый уровни распознания вложенного текста
        /// </summary>
        /// <param name="iText">распознаваемый текст</param>
        /// <returns>включен - true, иначе false</returns>
        public bool BeginIncludeText(String iText)
        {
            bool lIncludePossible = IncludePossible;
            
            if (lIncludePossible)
            {
                m_CurrentIncludeLevel++;
                // A fresh slot resets RdIndex to 0 and gives the level a default format. The first
                // call moves from -1 to level 0, so the top text lives in slot 0.
                m_IncludeLevelData[m_CurrentIncludeLevel] = new IncludeLevelData(iText);
            }

            return lIncludePossible;
        }

        /// <summary>
        /// Завершет распознание вложенного текста
        /// </summary>
        public void EndIncludeText()
        {
            // The level never drops below 0, so extra EndIncludeText calls keep the top slot
            // current.
            m_CurrentIncludeLevel--;
            if (m_CurrentIncludeLevel < 0)
            {
                m_CurrentIncludeLevel = 0;
            }
        }
        #endregion

        /// <summary>
        /// Документ распознили неуспешно
        /// </summary>
        /// <param name="iError">стринга ошибки распознания</param>
        public void Failed(string iError)
        {
            // Only the last message is kept. IsFailed is true while Error is not the empty string.
            m_Error = iError;
        }

        #region управление запоминанием и восстановлением текущего формата вывода
        /// <summary>
        /// Сохранить текущий формат вывода в в указанной ячейке памяти
        /// </summary>
        /// <param name="iStoragePosition">ячейка памяти для формата</param>
        /// <returns>true - сохранение завершено успешно</returns>
        public bool StoreOutputFormat(uint iStoragePosition)
        {
            try
            {
                // The getter hands over a clone, so later changes to the current format do not
                // reach the stored copy.
                m_OutputFormatStorage[iStoragePosition] = OutputFormat;
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                // An out-of-range position returns false without setting Error, so IsFailed stays
                // unchanged.
                return false;
            }
        }

        /// <summary>
        /// Восстановить формат вывода из указанной ячейки памте
        /// </summary>
        /// <param name="iStoragePosition">ячейка памяти для формата</param>
        /// <returns>true - восстановление завершено успешно</returns>
        public bool RestoreOutputFormat(uint iStoragePosition)
        {
            try
            {
                IOutputFormat of = m_OutputFormatStorage[iStoragePosition];
                // An empty slot is a parse error and sets Error. An out-of-range position only
                // returns false.
                if (of == null)
                {
                    Failed("output format not initialized");
                    return false;
                }
                OutputFormat = of;
                return true;
            }
            catch (IndexOutOfRangeException)
            {
                return false;
            }
        }
        #endregion
    }
}
