/*
 * Holds one output format (field width, decimal places, number base, fill character) and turns a
 * tag's raw value into text according to the tag's media kind. Parse reads these settings from a
 * "$%" directive at the parser context's read position and advances that position only on success.
 * Format sends counter, register and timer values through conversion, then decimal-point
 * insertion, then padding. Single bits, bit groups and ASCII registers have fixed handling
 * instead. OutputFormatStorage keeps ten numbered slots and hands out clones under a lock, so a
 * caller never holds the stored instance.
 */
using System;
using System.Text;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    /// <summary>
    /// Формат вывода, хранящий свойства формата
    /// </summary>
    public class OutputFormat : ICloneable, IOutputFormat
    {
        /// <summary>
        /// Minimum length that FillUp pads to; 0 disables padding, and longer strings are never
        /// truncated.
        /// </summary>
        private UInt32 m_FieldWidth;
        /// <summary>
        /// Count of digits FillUpDecimalPlaces puts after an inserted point; 0 means ValueToBase
        /// skips that step entirely.
        /// </summary>
        private UInt32 m_DecimalPlaces;
        private EFormatBase m_FormatBase;
        private EFillUpWith m_FillUpWith;

        /// <summary>
        /// Создает объект описания формата вывода
        /// </summary>
        public OutputFormat() : this(0, 0, EFormatBase.Decimal, EFillUpWith.Spaces)
        {
        }

        /// <summary>
        /// создает обект для вывода значений регистров и таймеров 
        /// </summary>
        /// <param name="iFieldWidth"></param>
        /// <param name="iFormat"></param>
        /// <param name="iFillUpWith"></param>
        public OutputFormat(UInt32 iFieldWidth, EFormatBase iFormat, EFillUpWith iFillUpWith) :
            this(iFieldWidth, 0, iFormat, iFillUpWith)
        {
        }

        /// <summary>
        /// создает объект формата для вывода чисел с плавующей точкой 
        /// </summary>
        /// <param name="iFieldWidth"></param>
        /// <param name="iDecimalPlaces"></param>
        /// <param name="iFillUpWith"></param>
        public OutputFormat(UInt32 iFieldWidth, UInt32 iDecimalPlaces, EFormatBase iFormat, EFillUpWith iFillUpWith)
        {
            m_FieldWidth = iFieldWidth;
            m_DecimalPlaces = iDecimalPlaces;
            m_FormatBase = iFormat;
            m_FillUpWith = iFillUpWith;
        }

        /// <summary>
        /// Клонирующий конструктор
        /// </summary>
        /// <param name="iOutputFormat"></param>
        public OutputFormat(OutputFormat iOutputFormat)
        {
            // Copies all four settings; Clone relies on this so that a copy can be reparsed
            // without touching the source.
            m_FieldWidth = iOutputFormat.m_FieldWidth;
            m_DecimalPlaces = iOutputFormat.m_DecimalPlaces;
            m_FormatBase = iOutputFormat.m_FormatBase;
            m_FillUpWith = iOutputFormat.m_FillUpWith;
        }

        /// <value>Ширина поля в символах</value>
        public UInt32 FieldWidth
        {
            get { return m_FieldWidth; }
        }

        /// <value>Количество децимальных позиций</value>
        public UInt32 DecimalPlaces
        {
            get { return m_DecimalPlaces; }
        }

        /// <value>Основание кодирования</value>
        public EFormatBase FormatBase
        {
            get { return m_FormatBase; }
        }

        /// <value>Символ - заполнитель</value>
        public EFillUpWith FillUpWith
        {
            get { return m_FillUpWith; }
        }

        /// <summary>
        /// Реализация интрефейса IColnable
        /// </summary>
        public object Clone()
        {
            // The storage indexer and the parser context's OutputFormat getter both return results
            // of this, so Parse on the returned object changes only the copy.
            OutputFormat lOutputFormat = new OutputFormat(this);
            return lOutputFormat;
        }

        /// <summary>
        /// Привести значение к ширине поля символами - заполнителями
        /// </summary>
        /// <param name="iValueString"></param>
        protected string FillUp(string iValueString)
        {
            // Strings already at or above the field width are returned unchanged. With zero fill,
            // a leading minus stays in front and the zeros go after it. For example, width 5 turns
            // "-42" into "-0042" with zeros but into "  -42" with spaces. An empty string with
            // zeros and width 3 becomes "000".
            string lResultValueString = iValueString;
            if (iValueString.Length < m_FieldWidth)
            {
                if (m_FillUpWith == EFillUpWith.Spaces || iValueString.Length == 0 || iValueString[0] != '-')
                {
                    string lFillUpString;
                    // The difference is positive here, since the enclosing test guarantees length
                    // < width, so the cast cannot go negative.
                    int lFillUpCharCount = (int)(m_FieldWidth - iValueString.Length);
                    if (m_FillUpWith == EFillUpWith.Spaces)
                    {
                        lFillUpString = new string(' ', lFillUpCharCount);
                    }
                    else
                    {
                        lFillUpString = new string('0', lFillUpCharCount);
                    }
                    lResultValueString = lFillUpString + iValueString;
                }
                else
                {
                    //знак '-' отдельно
                    string lFillUpString; 
                    int lFillUpCharCount = (int)(m_FieldWidth - iValueString.Length);
                    lFillUpString = new string('0', lFillUpCharCount);
                    lResultValueString = iValueString[0] + lFillUpString + iValueString.Substring(1,iValueString.Length-1);
                }
                
            }
            return lResultValueString;
        }

        /// <summary>
        /// привести количество децимальных позиций к согласованному виду
        /// </summary>
        /// <param name="iValueString"></param>
        /// <returns></returns>
        protected string FillUpDecimalPlaces(string iValueString)
        {
            // Splits off the sign, places the point DecimalPlaces digits from the right, and pads
            // with leading zeros when there are too few digits. With 2 places, "12345" becomes
            // "123.45", "45" becomes "0.45", "5" becomes "0.05" and "-5" becomes "-0.05". A null
            // or empty input is treated as "0" and so gives "0.00".
            if (iValueString == null || iValueString == string.Empty)
            {
                iValueString = "0";
            }
            bool isNegative = '-' == iValueString[0];
            StringBuilder lValSB;
            if (isNegative)
            {
                lValSB = new StringBuilder(iValueString.Substring(1,iValueString.Length-1));
            }
            else
            {
                lValSB = new StringBuilder(iValueString);
            }

            if (lValSB.Length > m_DecimalPlaces)
            {
                // Enough digits remain for an integer part, so the point goes inside the string.
                lValSB.Insert((int)(lValSB.Length - m_DecimalPlaces), ".");
            }
            else if (lValSB.Length == m_DecimalPlaces)
            {
                lValSB.Insert(0, "0.");
            }
            else
            {
                // Too few digits: zeros fill up to DecimalPlaces before "0." is prefixed, so the
                // fraction always has exactly DecimalPlaces digits.
                string lZeros = new string('0', (int)(m_DecimalPlaces - lValSB.Length));
                lValSB.Insert(0, lZeros);
                lValSB.Insert(0, "0.");
            }

            if (isNegative)
            {
                lValSB.Insert(0,"-");
            }
            return lValSB.ToString();
        }

        /// <summary>
        /// Преобразует значение в строку используя формат по умолчанию
        /// </summary>
        /// <param name="iValue">преобразуемое значение</param>
        /// <returns>преобразованное значение</returns>
        protected string ValueToDefault(Object iValue)
        {
            // Only a boxed uint is handled. Its bits are reinterpreted as a signed int, so
            // 0xFFFFFFFF prints as "-1". Any other type yields an empty string.
            if (iValue is uint)
            {
                return ((int)((uint)iValue)).ToString();
            }


            return String.Empty;
        }

        /// <summary>
        /// Привести значение к бинарному виду
        /// </summary>
        /// <param name="iValue"></param>
        /// <param name="iDigits"></param>
        /// <param name="iLeadingZeros"></param>
        /// <returns></returns>
        protected string ValueToBinary(Object iValue, UInt32 iDigits, Boolean iLeadingZeros)
        {
            // Throws InvalidCastException unless iValue is a boxed uint. The mask keeps the low
            // iDigits bits. It is computed in long so that 32 digits gives an all-ones mask
            // without shifting an int by 32. For example, value 5 with 8 digits and leading zeros
            // gives "00000101". Value 2 with 1 digit gives "0".
            UInt32 value = (UInt32)iValue;
            UInt32 AND = (UInt32)((1L << (int)iDigits) - 1L);
            UInt32 and_result = (UInt32)(value & AND);
            string resultStr = Convert.ToString((long)and_result, 2);
            if (iLeadingZeros && resultStr.Length < iDigits)
            {
                resultStr = new string('0', (int)(iDigits - resultStr.Length)) + resultStr;
            }
            return resultStr;
        }

        /// <summary>
        /// Преобразует значение в строку, используя основание преобразования
        /// с расширением в сторону положительной бесконечности до минимального количества символов
        /// </summary>
        /// <param name="iValue">преобразуемое значение</param>
        /// <param name="iBase">основание преоразования</param>
        /// <returns>преобразованное значение</returns>
        protected string ValueToBase(Object iValue, int iBase)
        {
            // The bits are reinterpreted as a signed int before conversion. Base 10 then shows a
            // minus sign, while bases 8 and 16 show the two's-complement digits. For example,
            // 0xFFFFFFFF gives "-1" in decimal and "ffffffff" in hex. Decimal places apply to
            // every base. For example, 1234 with 1 place, width 6 and zeros becomes "123.4" and
            // then "0123.4".
            int resultOrig = (int)((uint)iValue);
            string resultStr = Convert.ToString(resultOrig, iBase);
            if(m_DecimalPlaces != 0)
            {
                resultStr = FillUpDecimalPlaces(resultStr);
            }
            
            resultStr = FillUp(resultStr);
            return resultStr;
        }

        /// <summary>
        /// Преобразует значение в строку в десятичной системе счисления
        /// </summary>
        /// <param name="iValue">преобразуемое значение</param>
        /// <returns>значение в виде строки</returns>
        protected string ValueToDec(Object iValue)
        {
            return ValueToBase(iValue, 10);
        }

        /// <summary>
        /// Преобразует значение в строку в шестнадцатеричной системе счисления
        /// </summary>
        /// <param name="iValue">преобразуемое значение</param>
        protected string ValueToHex(Object iValue)
        {
            return ValueToBase(iValue, 16);
        }

        /// <summary>
        /// Преобразует значение в строку в восьмиричной системе счисления
        /// </summary>
        /// <param name="iValue">преобразуемое значение</param>
        protected string ValueToOct(Object iValue)
        {
            return ValueToBase(iValue, 8);
        }

        /// <summary>
        /// Преобразует значение в строку в соответствии с текущим форматом вывода
        /// </summary>
        /// <param name="iTagValue">ссылка на объект, чье значение преобразуется</param>
        /// <returns>значение в виде строки</returns>
        public string Format(ITextTagValue iTagValue)
        {

            // The media kind decides the conversion before the format's own settings are
            // consulted. Single inputs, outputs and flags always print one binary digit. The
            // eight-bit groups always print eight zero-padded digits.
            switch (iTagValue.TextTag.Media)
            {
                case ETextTagMedia.Input:
                case ETextTagMedia.Output:
                case ETextTagMedia.Flag:
                    return ValueToBinary(iTagValue.RawValue, 1, false);

                case ETextTagMedia.Inputs8:
                case ETextTagMedia.Outputs8:
                case ETextTagMedia.Flags8:
                    return ValueToBinary(iTagValue.RawValue, 8, true);

                case ETextTagMedia.Counter:
                case ETextTagMedia.Register:
                case ETextTagMedia.Timer:
                    // A format with all default settings prints the plain signed value with no
                    // padding, bypassing ValueToBase.
                    if (m_FieldWidth == 0 && m_DecimalPlaces == 0 && EFormatBase.Decimal == m_FormatBase)
                    {
                        return ValueToDefault(iTagValue.RawValue);
                    }
                    switch (m_FormatBase)
                    {
                        case EFormatBase.Binary:
                            // Binary output always uses 32 zero-padded digits, so field width,
                            // fill and decimal places do not apply here.
                            return ValueToBinary(iTagValue.RawValue, 32, true);

                        case EFormatBase.Decimal:
                            return ValueToDec(iTagValue.RawValue);

                        case EFormatBase.Hexadecimal:
                            string lHex = ValueToHex(iTagValue.RawValue);
                            // Upper-casing happens after padding, which only touches hex letters
                            // because the padding is spaces or zeros.
                            return lHex.ToUpper();

                        case EFormatBase.Octal:
                            return ValueToOct(iTagValue.RawValue);
                    }
                    // A base value not listed above leaves the inner switch and ends with the
                    // empty string below.
                    break;
                case ETextTagMedia.RegisterAsAscii:
                    {
                        StringBuilder sb = new StringBuilder();
                        uint value = (uint)iTagValue.RawValue;
                        // BitConverter follows machine byte order; on a little-endian machine
                        // index 3 is the most significant byte. The loop therefore emits
                        // characters from high byte to low and drops zero bytes. For example,
                        // bytes 0x41, 0x42, 0x00, 0x43 from high to low give "ABC".
                        byte[] bytes = BitConverter.GetBytes(value);
                        for (int i = 3; i >= 0; i--)
                        {
                            if (bytes[i] != (byte)0)
                                sb.Append((char)bytes[i]);
                        }
                        return sb.ToString();
                    }
            }

            // Any media kind not handled above formats as an empty string.
            return string.Empty;
        }

        /// <summary>
        /// Вычитывает из документа формат вывода
        /// </summary>
        /// <param name="iParserContext">вычитываемый документ</param>
        /// <returns>true - вычитывание успешно, иначе false</returns>
        public bool Parse(IParserContext iParserContext)
        {
            // The expected syntax is "$%", then two width digits, then an optional '.' with one
            // decimal-place digit, then one base letter. For example, "$%08.2X" sets width 8, 2
            // places, hex and zero fill, and moves the read index by 7. Settings assigned before a
            // failure keep their new values, while the context's index stays where it was.
            String lText = iParserContext.Text;
            int lIndex = iParserContext.RdIndex;

            string lMagicNr = lText.Substring(lIndex, 2);
            if (lMagicNr != "$%")
            {
                iParserContext.Failed("$% missing");
                return false;
            }
            lIndex += 2;
            try
            {
                // Both too few remaining characters and non-numeric width text land in the catch
                // below and report the same error.
                string lFlStr = lText.Substring(lIndex, 2);
                m_FieldWidth = uint.Parse(lFlStr);
                lIndex += 2;
            }
            catch (Exception)
            {
                iParserContext.Failed("invalid field with");
                return false;
            }

            char lFormatChar = lText[lIndex];
            lIndex++;

            // Only one digit is read, so decimal places range from 0 to 9.
            if ('.' == lFormatChar)
            {
                try
                {
                    string lDps = string.Empty;
                    lDps = lDps + lText[lIndex];
                    m_DecimalPlaces = uint.Parse(lDps);
                    lIndex++;
                }
                catch (Exception)
                {
                    iParserContext.Failed("invalid decimal placed");
                    return false;
                }
                lFormatChar = lText[lIndex];
                lIndex++;
            }
            switch (lFormatChar)
            {
                // Upper-case letters select zero fill and lower-case letters select space fill;
                // the base is the same for each pair.
                case 'D':
                    m_FormatBase = EFormatBase.Decimal;
                    m_FillUpWith = EFillUpWith.Zeros;
                    break;
                case 'X':
                    m_FormatBase = EFormatBase.Hexadecimal;
                    m_FillUpWith = EFillUpWith.Zeros;
                    break;
                case 'O':
                    m_FormatBase = EFormatBase.Octal;
                    m_FillUpWith = EFillUpWith.Zeros;
                    break;
                case 'B':
                    m_FormatBase = EFormatBase.Binary;
                    m_FillUpWith = EFillUpWith.Zeros;
                    break;

                case 'd':
                    m_FormatBase = EFormatBase.Decimal;
                    m_FillUpWith = EFillUpWith.Spaces;
                    break;
                case 'x':
                    m_FormatBase = EFormatBase.Hexadecimal;
                    m_FillUpWith = EFillUpWith.Spaces;
                    break;
                case 'o':
                    m_FormatBase = EFormatBase.Octal;
                    m_FillUpWith = EFillUpWith.Spaces;
                    break;
                case 'b':
                    m_FormatBase = EFormatBase.Binary;
                    m_FillUpWith = EFillUpWith.Spaces;
                    break;

                default:
                    iParserContext.Failed("invalid format base");
                    return false;
            }

            // The read index is written back only here, after every part has parsed.
            iParserContext.RdIndex = lIndex;
            return true;
        }
    }

    /// <summary>
    /// Класс, в котором хранятся форматы для вывода
    /// </summary>
    public class OutputFormatStorage
    {
        /// <summary>
        /// Максимальное количество форматов
        /// </summary>
        private const int cCntFormats = 10;

        /// <summary>
        /// Ten slots, each starting as a default format, so Restore on an unused slot yields the
        /// default format rather than null.
        /// </summary>
        private IOutputFormat[] m_OutputFormats = new IOutputFormat[cCntFormats];

        public OutputFormatStorage()
        {
            for (int i = 0; i < m_OutputFormats.Length; i++)
            {
                m_OutputFormats[i] = new OutputFormat();
            }
        }

        public IOutputFormat this[uint iIndex]
        {
            get
            {
                // The array itself is the lock object, so reads and writes of any slot are
                // serialised.
                lock (m_OutputFormats)
                {
                    // A slot can hold null because the setter stores whatever it is given; the
                    // parser context reports such a slot as uninitialised.
                    if (m_OutputFormats[iIndex] == null)
                    {
                        return null;
                    }
                    // Throws InvalidCastException if the stored format does not implement
                    // ICloneable. An index above 9 throws IndexOutOfRangeException, which the
                    // parser context's store and restore methods catch.
                    Object cloneObj = ((ICloneable)m_OutputFormats[iIndex]).Clone();
                    return cloneObj as IOutputFormat;
                }
            }
            set
            {
                lock (m_OutputFormats)
                {
                    // The reference is stored as given, without a copy; the parser context passes
                    // in an already-cloned format.
                    m_OutputFormats[iIndex] = value;
                }
            }
        }
    }
}
