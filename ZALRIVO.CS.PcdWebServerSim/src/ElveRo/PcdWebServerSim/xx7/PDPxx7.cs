/*
 * Parses a variable address of the form 'PDP,,<address>' or 'PDP,,<address>,<format>' into area,
 * datablock number, size, byte offset, bit number and output format. Any violation throws an
 * EResponseException carrying a fixed error text. Create checks the outer comma fields, sends the
 * address to a parser chosen by its first letter, and then sets the format, using signed decimal
 * when no format is given. The format checks come last because they depend on the area and size
 * already set. The address is upper-cased before parsing but the format letter is not, so 'x' and
 * 'X' remain different formats.
 */
using System;
using System.Globalization;


namespace ElveRo.PcdWebServerSim.xx7
{
    #region PDPxx7 (PdpAccess)
    /// <summary>
    ///  PDP parser (access parser)
    /// </summary>
    public class PdpXx7 : PDP
    {

        #region private member

        /// <summary>
        /// Holds the text exactly as passed to Create, before upper-casing; ToString returns it.
        /// </summary>
        private string m_AsString;
        private EArea m_Area;
        /// <summary>
        /// Set only by ParseDBAddress.
        /// </summary>
        private uint m_DBNumber;
        private ESize m_Size;
        private uint m_Offset;
        /// <summary>
        /// Set only for BIT size, and always in the range 0 to 7 once parsing succeeds.
        /// </summary>
        private uint m_BitNumber;
        private EFormat m_Format;

        #endregion private member

        #region public enum

        // All structures
        public enum EArea
        {
            Inputs,
            Outputs,
            Merkers,
            Datablocks,
            Timers,
            Counters,
            Status
        };

        public enum EFormat
        {
            Hex_Lowercase,
            Hex_Uppercase,
            Octal,
            Time_DT,
            Date_DT,
            Decimal_Signed,
            Decimal_Unsigned,
            Binary,
            S7Timer,
            FloatingPoint,
            S7String,
            SzString,
        };

        /// <summary>
        /// Negative values are errors and zero is success; GetErrorText has its own text for five
        /// of the negative codes.
        /// </summary>
        public enum EPDPParserErrors
        {
            TAG_STRINGS_ONLY_IN_DB = -20,
            TAG_SYNTAX_ERROR = -19,
            TAG_INVALID_FORMAT = -18,
            TAG_NO_VARIABLE = -17,
            TAG_VARIABLE_ONLY = -16,
            TAG_READ_ONLY = -15,
            TAG_NOT_SUPPORTED = -14,
            TAG_OK = 0,
            TAG_STATUS = 1
        };

        /// <summary>
        /// A BIT size requires a bit number after a further dot, and every other size forbids one.
        /// </summary>
        public enum ESize
        {
            BIT,
            BYTE,
            WORD,
            DT,
            DWORD
        };


        #endregion public enum

        #region public property


        public EArea Area
        {
            get { return m_Area; }
        }


        public uint DBNumber
        {
            get { return m_DBNumber; }
        }


        public ESize Size
        {
            get { return m_Size; }
        }


        public uint Offset
        {
            get { return m_Offset; }
        }


        public uint BitNumber
        {
            get { return m_BitNumber; }
        }


        public EFormat Format
        {
            get { return m_Format; }
        }



        #endregion PDP member properties

        #region Public static methodes


        /// <summary>
        /// Any code without its own case, including TAG_OK, TAG_STATUS, TAG_READ_ONLY and
        /// TAG_VARIABLE_ONLY, gets the generic text.
        /// </summary>
        public static string GetErrorText(EPDPParserErrors iError)
        {
            EPDPParserErrors e = iError;

            switch (e)
            {
                case EPDPParserErrors.TAG_NO_VARIABLE:
                    return "No such variable found";
                case EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB:
                    return "String cannot be read in specified memory area";
                case EPDPParserErrors.TAG_INVALID_FORMAT:
                    return "Invalid format (for specified area)";
                case EPDPParserErrors.TAG_NOT_SUPPORTED:
                    return "Not supported feature";
                case EPDPParserErrors.TAG_SYNTAX_ERROR:
                    return "Syntax error in tag";
                default:
                    return "Unknown error in PLC Web-Access";
            }
        }



        #endregion Public static methodes

        #region Create and Overrides

        //////////////////////////////////////////////////////////////////////////
        // overrides
        //////////////////////////////////////////////////////////////////////////

        public override void Create(string iPDP)
        {
            // The raw text is stored before any check, so ToString returns it even when parsing
            // throws partway through.
            m_AsString = iPDP;

            // For example, 'PDP,,DB1.DBW4,u' splits into 'PDP', '', 'DB1.DBW4' and 'u'; without a
            // format there are only three parts.
            string[] Addressing = iPDP.Split(new char[] { ',' });
            if (Addressing.Length != 4 && Addressing.Length != 3)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // "PDP"
            if ("PDP" != Addressing[0])
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // ""
            if ("" != Addressing[1])
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // the PLC variable
            string address = Addressing[2];
            // An empty address, as in 'PDP,,', is reported as no variable rather than as a syntax
            // error.
            if (address.Length < 1)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));

            // Upper-casing happens after the raw text is saved and before dispatch, so
            // 'db1.dbx0.3' parses the same as 'DB1.DBX0.3'.
            address = address.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

            // Dispatch looks only at the first letter, and the area parsers check the rest; 'DX1',
            // for instance, reaches ParseDBAddress and fails there for lacking a dotted part.
            switch (address[0])
            {
                case 'I': case 'Q': case 'M':
                    ParseIQMAddress(address);
                    break;

                case 'D':
                    ParseDBAddress(address);
                    break;

                // Timer and counter addresses are refused with 'Not supported feature' before any
                // further parsing.
                case 'T': case 'C':
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NOT_SUPPORTED));

                // Every address starting with 'S' goes to ParseStatus, which accepts only the
                // exact word STATUS.
                case 'S':
                    ParseStatus(address);
                    break;

                // 'R' and every other unlisted letter are reported as no variable.
                case 'R':
                default:
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));
            }

            // Standard format decimal, if not specified
            if (Addressing.Length == 3)
                m_Format = EFormat.Decimal_Signed;
            else
                ParseFormat(Addressing[3]);
        }



        /// <summary>
        /// Returns the stored raw text, not a normalised address.
        /// </summary>
        public override string ToString()
        {
            return m_AsString;
        }


        #endregion Create and Overrides

        #region Address parsing

        /// <summary>
        /// Expects 'DB&lt;n&gt;.DB&lt;size&gt;&lt;offset&gt;', with a third dotted part only for
        /// bit size; 'DB10.DBX2.5' gives DB 10, BIT, offset 2 and bit 5.
        /// </summary>
        protected virtual void ParseDBAddress(string iAddress)
        {
            // Datablock Addressing
            string[] DBParts = iAddress.Split(new char[] { '.' });

            // A bare 'DB10' without the variable part is a syntax error.
            if (DBParts.Length < 2)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // determine DB: DB{0...65535}
            if (DBParts[0].IndexOf("DB") != 0)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // The area is set before the number is parsed, so a failure below leaves this field
            // already changed.
            m_Area = EArea.Datablocks;

            try
            {
                // An empty or non-numeric rest after 'DB' makes Parse throw, and the catch turns
                // that into a syntax error.
                m_DBNumber = UInt32.Parse(DBParts[0].Substring(2));
            }
            catch
            {
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }

            // determine Variablenreference: DB{DBXCDWR}{0..}

            // now check the rest, DB part has offset & size
            // check "DB" part
            if (DBParts[1].IndexOf("DB") != 0 || DBParts[1].Length < 3)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // The third character picks the size: 'DBB' is byte, 'DBW' word, 'DBD' double word and
            // 'DBX' bit. The length check above ensures that this character exists.
            switch (DBParts[1][2])
            {
                case 'B':
                    this.m_Size = ESize.BYTE;
                    break;
                case 'W':
                    this.m_Size = ESize.WORD;
                    break;
                case 'D':
                    this.m_Size = ESize.DWORD;
                    break;
                case 'X':
                    this.m_Size = ESize.BIT;
                    break;
                default:
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }


            // now we've got the size, now we need to know the offset
            try
            {
                // The offset is everything after the size letter, for example '12' in 'DBW12'.
                m_Offset = UInt32.Parse(DBParts[1].Substring(3));
            }
            catch
            {
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }

            // BIT requires a bit-number in the db-address
            if (this.m_Size == ESize.BIT)
            {
                // A bit address needs exactly three dotted parts, for example 'DB1.DBX0.7'.
                if (DBParts.Length != 3)
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

                // extract the bit address
                try
                {
                    string p2 = DBParts[2];
                    m_BitNumber = UInt32.Parse(p2);
                    // Values above 7 throw inside the try, and the catch replaces that with the
                    // same syntax error text, so 'DB1.DBX0.8' fails.
                    if (m_BitNumber > 7)
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                }
                catch
                {
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                }
            }
            else
            {
                // A non-bit size with a bit part, such as 'DB1.DBW0.1', is rejected.
                if (DBParts.Length == 3)
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }
        }

        /// <summary>
        /// Expects an area letter, an optional size letter, a byte offset and, for bits,
        /// '.&lt;bit&gt;'. 'IW4' is input word 4, and 'Q1.3' is output bit 3 of byte 1 because a
        /// digit right after the area letter means bit size.
        /// </summary>
        protected virtual void ParseIQMAddress(string iAddress)
        {
            // Input Output Merker Addressing
            string[] IQMParts = iAddress.Split(new char[] { '.' });


            if (IQMParts.Length < 1)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // so right, the part without format
            string p = IQMParts[0];

            // At least two characters are needed, because the area letter and the next character
            // are read without further bounds checks.
            if (p.Length < 2)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            int pos = 0;

            // Input, Output or Merker Area
            {
                // Create has already limited the first letter to I, Q or M, so one of these cases
                // always matches.
                char e = p[pos];
                switch (e)
                {
                    case 'I':
                        m_Area = EArea.Inputs;
                        break;
                    case 'Q':
                        m_Area = EArea.Outputs;
                        break;
                    case 'M':
                        m_Area = EArea.Merkers;
                        break;
                }
            }
            pos++;


            // Needed Size
            {
                // The second character is either a size letter, which is consumed by advancing
                // pos, or the first offset digit, which leaves pos where it is.
                char e = p[pos];
                switch (e)
                {
                    case 'B':
                        pos++;
                        m_Size = ESize.BYTE;
                        break;
                    case 'W':
                        pos++;
                        m_Size = ESize.WORD;
                        break;
                    case 'D':
                        pos++;
                        m_Size = ESize.DWORD;
                        break;
                    // 'X' also means bit size but must be followed by a digit, as in 'MX2.0'; that
                    // digit is not consumed because it starts the offset.
                    case 'X':
                        pos++;
                        if (pos >= p.Length)
                            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                        e = p[pos];
                        if (e < '0' || e > '9')
                            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                        m_Size = ESize.BIT;
                        break;
                    // 'C' has no size of its own: it falls into the digit test and is therefore
                    // rejected.
                    case 'C':
                    default:
                        if (e < '0' || e > '9')
                            throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                        m_Size = ESize.BIT;
                        break;
                }
            }




            // Address
            try
            {
                // The rest of the text is the byte offset: 'IB10' gives offset 10 as a byte, and
                // 'I10' gives offset 10 as a bit address.
                string a = p.Substring(pos);
                m_Offset = UInt32.Parse(a);
            }
            catch
            {
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }

            // BIT requires a bit-number in the IQM-address
            if (ESize.BIT == m_Size)
            {
                // A bit address needs exactly one dotted suffix, so 'I0.7' is accepted while 'I0'
                // and 'I0.1.2' are rejected.
                if (IQMParts.Length != 2)
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

                // extract the bit address
                try
                {
                    string p2 = IQMParts[1];
                    m_BitNumber = UInt32.Parse(p2);
                    // Only bits 0 to 7 pass; 'I0.8' throws inside the try and becomes the same
                    // syntax error.
                    if (m_BitNumber > 7)
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                }
                catch
                {
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
                }
            }
            else
            {
                // A bit suffix on a byte, word or double word, such as 'IB0.1', is rejected.
                if (IQMParts.Length == 2)
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }
        }


        /// <summary>
        /// Reads 'T&lt;n&gt;' or 'C&lt;n&gt;' as a timer or counter with size DT and offset n, so
        /// 'T5' gives timer 5.
        /// </summary>
        protected virtual void ParseTCAddress(string iAddress)
        {
            if (iAddress.Length < 2)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));

            // either C or T
            switch (iAddress[0])
            {
                case 'C':
                    m_Area = EArea.Counters;
                    break;
                case 'T':
                    m_Area = EArea.Timers;
                    break;
            };

            m_Size = ESize.DT;

            try
            {
                m_Offset = UInt32.Parse(iAddress.Substring(1));
            }
            catch
            {
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_SYNTAX_ERROR));
            }
        }

        protected virtual void ParseStatus(string iAddress)
        {
            // The address arrives upper-cased, so only the exact word STATUS matches; 'STAT' or
            // 'STATUS1' is reported as no variable.
            if ("STATUS" != iAddress)
            {
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_NO_VARIABLE));
            }

            m_Area = EArea.Status;
        }

        /// <summary>
        /// Takes exactly one case-sensitive letter and checks it against the area, and for 'f' the
        /// size, set by the address parser, so it must run after that parser.
        /// </summary>
        protected virtual void ParseFormat(string iFormat)
        {
            if (iFormat.Length != 1)
                throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));

            switch (iFormat[0])
            {
                case 'x':
                    m_Format = EFormat.Hex_Lowercase;
                    // The three radix formats x, X and o are refused only for the status area.
                    if (EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'X':
                    m_Format = EFormat.Hex_Uppercase;
                    if (EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'o':
                    m_Format = EFormat.Octal;
                    if (EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case ('T'):
                    m_Format = EFormat.Time_DT;
                    // Time, date, signed decimal and binary are refused for timers, counters and
                    // status.
                    if (EArea.Counters == m_Area || EArea.Timers == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'D':
                    m_Format = EFormat.Date_DT;
                    if (EArea.Counters == m_Area || EArea.Timers == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'd':
                    m_Format = EFormat.Decimal_Signed;
                    if (EArea.Counters == m_Area || EArea.Timers == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'b':
                    m_Format = EFormat.Binary;
                    if (EArea.Counters == m_Area || EArea.Timers == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'u':
                    m_Format = EFormat.Decimal_Unsigned;
                    // Unsigned decimal is allowed for counters but not for timers or status.
                    if (EArea.Timers == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 't':
                    m_Format = EFormat.S7Timer;
                    // 't' requires the timer area, which only ParseTCAddress sets.
                    if (EArea.Timers != m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'f':
                    m_Format = EFormat.FloatingPoint;
                    // Floating point needs double-word size, so 'DB1.DBD0,f' and 'MD4,f' pass
                    // while 'MW4,f' fails.
                    if (this.m_Size != ESize.DWORD || EArea.Timers == m_Area || EArea.Counters == m_Area || EArea.Status == m_Area)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
                    }
                    break;
                case 'n':
                    m_Format = EFormat.S7String;
                    // 'n' is limited to datablocks and reports the string-specific error text
                    // instead of invalid format.
                    if (m_Area != EArea.Datablocks)
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB));
                    }
                    break;
                case 's':
                    m_Format = EFormat.SzString;
                    // 's' also allows the status area, so 'PDP,,STATUS,s' is accepted.
                    if ((m_Area != EArea.Datablocks) && (m_Area != EArea.Status))
                    {
                        throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_STRINGS_ONLY_IN_DB));
                    }
                    break;
                default:
                    // Any other letter, such as 'F' or 'S', gives the invalid format text.
                    throw new EResponseException(GetErrorText(EPDPParserErrors.TAG_INVALID_FORMAT));
            }
        }

        #endregion Address parsing
    };
    #endregion PDPxx7 (PdpAccess)
}
