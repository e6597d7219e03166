/*
 * Parses one text tag at the parser's read position into a media kind, an element number, a repeat
 * character and a count. Parse looks at the first character: '$' leads to direct addressing, where
 * ElementNr is the element itself, and '@' leads to indirect addressing, where ElementNr names a
 * register whose value TextTagValue later uses as the element. Both parsers read
 * IParserContext.Text at RdIndex, move RdIndex past the tag on success, and report problems
 * through Failed and a false result. The fields keep their values between parses, so each parser
 * first resets Indirect and Count.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class TextTag : ITextTag
    {
        #region properties
          /// <summary>
          /// Chooses which branch of TextTagValue.GetValue renders the tag.
          /// </summary>
          protected ETextTagMedia m_Media;
          public ETextTagMedia Media
          {
            get { return this.m_Media; }
            set { this.m_Media = value; }
          }

          /// <summary>
          /// Holds the element for direct tags, a register number for indirect ones, and a slot 0
          /// to 9 for store and restore format tags.
          /// </summary>
          protected uint m_ElementNr;
          public uint ElementNr
          {
            get { return this.m_ElementNr; }
            set { this.m_ElementNr = value; }
          }

          /// <summary>
          /// Read only when Media is RepeatedChar.
          /// </summary>
          protected char m_RepeatedChar;
          public char RepeatedChar
          {
            get { return this.m_RepeatedChar; }
            set { this.m_RepeatedChar = value; }
          }

          /// <summary>
          /// Stays 1 for single elements, is 8 for the grouped upper-case tags, and is the repeat
          /// count for a direct repeated-character tag.
          /// </summary>
          protected uint m_Count = 1;
          public uint Count
          {
            get { return m_Count; }
            set { this.m_Count = value; }
          }

          protected bool m_Indirect;
          public bool Indirect
          {
            get { return this.m_Indirect; }
            set { this.m_Indirect = value; }
          }
        #endregion properties
        #region constructors
          /// <summary>
          /// Leaves every field at its default, with Count 1, until Parse fills them.
          /// </summary>
          public TextTag()
          {
          }

          /// <summary>
          /// Builds a direct tag without parsing: Indirect stays false and Count stays 1.
          /// </summary>
          public TextTag(ETextTagMedia iMedia, uint iElementNr)
          {
            m_Media = iMedia;
            m_ElementNr = iElementNr;
          }

        #endregion constructors
        #region methods
          /// <summary>
          /// Tries fixed prefixes at RdIndex in a set order. Each length test runs before its
          /// Substring, so text that ends early is skipped rather than throwing. For example
          /// "$R0100" sets Register, ElementNr 100 and moves the index by 6.
          /// </summary>
          protected bool ParseDirectAddressingParameter(IParserContext iParserContext)
          {
            bool result = true;
            m_Indirect = false;
            m_Count = 1;
            try
            {
              string s = iParserContext.Text;
              int idx = iParserContext.RdIndex;
              // Three-letter codes come before their two-letter prefix: if "$H" were tried first,
              // "$HH" would parse as Time_hhmmss and leave the second "H" in the text.
              if (s.Length >= (idx + 3) && "$HH" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Time_hh;
                idx += 3;
              }
              else if (s.Length >= (idx + 3) && "$HM" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Time_mm;
                idx += 3;
              }
              else if (s.Length >= (idx + 3) && "$HS" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Time_ss;
                idx += 3;
              }
              else if (s.Length >= (idx + 2) && "$H" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Time_hhmmss;
                idx += 2;
              }
              else if (s.Length >= (idx + 3) && "$DD" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Date_dd;
                idx += 3;
              }
              else if (s.Length >= (idx + 3) && "$DM" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Date_mm;
                idx += 3;
              }
              else if (s.Length >= (idx + 3) && "$DY" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Date_yy;
                idx += 3;
              }
              else if (s.Length >= (idx + 2) && "$D" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Date_yymmdd;
                idx += 2;
              }
              else if (s.Length >= (idx + 2) && "$d" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Date_ddmmyy;
                idx += 2;
              }
              else if (s.Length >= (idx + 3) && "$WN" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Week_ww;
                idx += 3;
              }
              else if (s.Length >= (idx + 3) && "$WD" == s.Substring(idx,3))
              {
                m_Media = ETextTagMedia.Week_dd;
                idx += 3;
              }
              else if (s.Length >= (idx + 2) && "$W" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Week_wwdd;
                idx += 2;
              }
              else if (s.Length >= (idx + 6) && "$i" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Input;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$o" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Output;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$f" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Flag;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$I" == s.Substring(idx, 2))
              {
                  m_Media = ETextTagMedia.Inputs8;
                  m_Count = 8;
                  m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                  idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$O" == s.Substring(idx, 2))
              {
                  m_Media = ETextTagMedia.Outputs8;
                  m_Count = 8;
                  m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                  idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$F" == s.Substring(idx, 2))
              {
                  m_Media = ETextTagMedia.Flags8;
                  m_Count = 8;
                  m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                  idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$C" == s.Substring(idx, 2))
              {
                m_Media = ETextTagMedia.Counter;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$R" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Register;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$T" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.Timer;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$L" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.IncludeText;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 6) && "$A" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.RegisterAsAscii;
                m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                idx += 6;
              }
              else if (s.Length >= (idx + 3) && "$s" == s.Substring(idx,2))
              {
                m_Media = ETextTagMedia.StoreOutputFormat;
                char pos = s[idx+2];
                if ((pos >= '0') && (pos <= '9'))
                {
                  m_ElementNr = (uint)(pos - '0');
                  idx += 3;
                }
                else
                {
                  iParserContext.Failed("unknown storage position");
                  result = false;
                }
              }
              else if ((s.Length >= (idx + 2)) && ('$' == s[idx]) && (s[idx + 1] >= '0') && (s[idx + 1] <= '9'))
              {
                m_Media = ETextTagMedia.RestoreOutputFormat;
                char pos = s[idx+1];
                m_ElementNr = (uint)(pos - '0');
                idx += 2;
              }
              else if (s.Length >= (idx + 4))
              {
                m_Media = ETextTagMedia.RepeatedChar;
                m_RepeatedChar = s[idx+1];
                m_Count = UInt32.Parse(s.Substring(idx+2,2));
                idx += 4;
              }
              else
              {
                iParserContext.Failed("unknown text tag");
                result = false;
              }
              // On the failure branches idx never moved, so RdIndex stays on the '$'.
              iParserContext.RdIndex = idx;
            }
            catch
            {
              // Reached mainly through UInt32.Parse throwing. RdIndex is not updated, but any
              // field set before the throw keeps its new value; "$R12ab" leaves Media set to
              // Register.
              iParserContext.Failed("invalid text tag");
              result = false;
            }
            return result;
          }

          protected bool ParseIndirectAddressingParameter(IParserContext iParserContext)
          {
            bool result = true;
            m_Indirect = true;
            m_Count = 1;
            try
            {
              string s = iParserContext.Text;
              int idx = iParserContext.RdIndex;
              // Text shorter than six characters from RdIndex fails here without moving RdIndex.
              if (s.Length >= (idx + 6))
              {
                if ("@i" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.Input;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else if ("@o" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.Output;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else if ("@f" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.Flag;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                  else if ("@I" == s.Substring(idx,2))
                  {
                      m_Media = ETextTagMedia.Inputs8;
                      m_Count = 8;
                      m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                      idx += 6;
                  }
                  else if ("@O" == s.Substring(idx,2))
                  {
                      m_Media = ETextTagMedia.Outputs8;
                      m_Count = 8;
                      m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                      idx += 6;
                  }
                  else if ("@F" == s.Substring(idx,2))
                  {
                      m_Media = ETextTagMedia.Flags8;
                      m_Count = 8;
                      m_ElementNr = UInt32.Parse(s.Substring(idx + 2, 4));
                      idx += 6;
                  }
                  else if ("@C" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.Counter;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else if ("@R" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.Register;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else if ("@L" == s.Substring(idx,2))
                {
                  m_Media = ETextTagMedia.IncludeText;
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else if (s.Length >= (idx + 6))
                {
                  m_Media = ETextTagMedia.RepeatedChar;
                  m_RepeatedChar = s[idx+1];
                  m_ElementNr = UInt32.Parse(s.Substring(idx+2,4));
                  idx += 6;
                }
                else
                {
                  iParserContext.Failed("unknown text tag");
                  result = false;
                }
                // Moves RdIndex past the six characters used on success; on failure idx is
                // unchanged.
                iParserContext.RdIndex = idx;
              }
              else
              {
                iParserContext.Failed("unknown text tag");
                result = false;
              }
            }
            catch
            {
              iParserContext.Failed("invalid text tag");
              result = false;
            }
            return result;
          }
        #endregion methods
        #region interface ITextTag
          /// <summary>
          /// Any first character other than '$' or '@' returns false without calling Failed or
          /// moving RdIndex, so the caller has to handle it. RdIndex must lie inside Text, since
          /// this indexing sits outside any try.
          /// </summary>
          public bool Parse(IParserContext iParserContext)
          {
            bool result = false;
            if ('$' == iParserContext.Text[iParserContext.RdIndex])
            {
              result = ParseDirectAddressingParameter(iParserContext);
            }
            else if ('@' == iParserContext.Text[iParserContext.RdIndex])
            {
              result = ParseIndirectAddressingParameter(iParserContext);
            }
            return result;
          }
      #endregion interface ITextTag
    }
}
