/*
 * Renders a parsed TextTag as output text. GetValue first finds the element number, reading the
 * register named in the tag when the tag is indirect. It then either formats the current local
 * date or time, or reads inputs, outputs, flags, counters, timers or registers through the parser
 * context. For those reads it stores the number in RawValue and passes this object to the
 * context's OutputFormat, so RawValue always holds the value from the latest GetValue.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
  public class TextTagValue : ITextTagValue
  {
    #region properties
      protected ITextTag m_TextTag;
      protected object m_RawValue;
      public object RawValue
      {
        get
        {
          return m_RawValue;
        }
      }
    #endregion properties

    #region constructors
      public TextTagValue(ITextTag iTextTag)
      {
        m_TextTag = iTextTag;
      }
    #endregion constructors

    #region interface ITextTagValue
      /// <summary>
      /// Returns the evaualted output string.
      /// </summary>
      public string GetValue(IParserContext iParserContext)
      {
        // Returns before the indirect lookup, so no register is read, and RawValue is left
        // unchanged.
        if (ETextTagMedia.IncludeText == m_TextTag.Media)
        {
          return String.Empty;
        }
        uint elementNr;
        // For an indirect tag ElementNr is a register number; if register 10 holds 57, "@R0010"
        // goes on to read register 57.
        if (m_TextTag.Indirect)
        {
          elementNr = (uint)iParserContext.ReadRegister(m_TextTag.ElementNr);
        }
        else
        {
          elementNr = m_TextTag.ElementNr;
        }
        string result = String.Empty;
        // Media kinds without a case here, such as storing and restoring the output format, yield
        // an empty string.
        switch (m_TextTag.Media)
        {
          // All date and time tags use local time, and "HH" is the 24-hour clock.
          case ETextTagMedia.Time_hh:
            result = DateTime.Now.ToString("HH");
            break;
          case ETextTagMedia.Time_mm:
            result = DateTime.Now.ToString("mm");
            break;
          case ETextTagMedia.Time_ss:
            result = DateTime.Now.ToString("ss");
            break;
          case ETextTagMedia.Time_hhmmss:
            result = DateTime.Now.ToString("HH:mm:ss");
            break;
          case ETextTagMedia.Date_dd:
            result = DateTime.Now.ToString("dd");
            break;
          case ETextTagMedia.Date_mm:
            result = DateTime.Now.ToString("MM");
            break;
          case ETextTagMedia.Date_yy:
            result = DateTime.Now.ToString("yy");
            break;
          case ETextTagMedia.Date_ddmmyy:
            result = DateTime.Now.ToString("dd.MM.yy");
            break;
          case ETextTagMedia.Date_yymmdd:
            result = DateTime.Now.ToString("yy-MM-dd");
            break;
          // The day number from DateEx is padded to two digits, so 3 becomes "03".
          case ETextTagMedia.Week_dd:
          {
            int weekday = DateEx.WeekDay(DateTime.Now);
            result = weekday.ToString("00");
          }
          break;
          case ETextTagMedia.Week_ww:
          {
            int week = DateEx.ISOWeekNumber(DateTime.Now);
            result = week.ToString("00");
          }
          break;
          case ETextTagMedia.Week_wwdd:
          {
            DateTime d = DateTime.Now;
            int week = DateEx.ISOWeekNumber(d);
            int weekday = DateEx.WeekDay(d);
            // Week 5, day 2 gives "05-02".
            result = String.Format("{0:00}-{1:00}", week, weekday);
          }
          break;
          // Inputs and outputs share ReadIO; the single bit becomes 0 or 1 before formatting.
          case ETextTagMedia.Input:
          case ETextTagMedia.Output:
          {
            bool flag = iParserContext.ReadIO(elementNr);
            m_RawValue = flag ? (uint)1 : (uint)0;
            // RawValue must be set before Format(this), since the formatter receives this object
            // and not the number.
            result = iParserContext.OutputFormat.Format(this);
          }
          break;
          case ETextTagMedia.Flag:
          {
            bool flag = iParserContext.ReadFlag(elementNr);
            m_RawValue = flag ? (uint)1 : (uint)0;
            result = iParserContext.OutputFormat.Format(this);
          }
          break;
          case ETextTagMedia.Inputs8:
          case ETextTagMedia.Outputs8:
            {
                // Reads eight elements upward from elementNr, and the first read ends in bit 7.
                // With only inputs 10 and 17 on, "$I0010" gives 128 + 1 = 129.
                uint value = 0;
                for (int i = 7; i >= 0; i--)
                {
                    value <<= 1;
                    bool flag = iParserContext.ReadIO(elementNr++);
                    value |= (flag ? (uint)1 : (uint)0);
                }
                m_RawValue = value;
                result = iParserContext.OutputFormat.Format(this);
            }
            break;
          case ETextTagMedia.Flags8:
            {
                uint value = 0;
                for (int i = 7; i >= 0; i--)
                {
                    value <<= 1;
                    bool flag = iParserContext.ReadFlag(elementNr++);
                    value |= (flag ? (uint)1 : (uint)0);
                }
                m_RawValue = value;
                result = iParserContext.OutputFormat.Format(this);
            }
            break;
          // Counters and timers are both read through ReadTC.
          case ETextTagMedia.Counter:
          case ETextTagMedia.Timer:
            {
              uint value = (uint)iParserContext.ReadTC(elementNr);
              m_RawValue = value;
              result = iParserContext.OutputFormat.Format(this);
            }
            break;
          case ETextTagMedia.Register:
          {
            uint value = (uint)iParserContext.ReadRegister(elementNr);
            m_RawValue = value;
            result = iParserContext.OutputFormat.Format(this);
          }
          break;
          // Takes the same read and RawValue as Register; only Media, which the formatter can see
          // through TextTag, differs.
          case ETextTagMedia.RegisterAsAscii:
            {
                uint value = (uint)iParserContext.ReadRegister(elementNr);
                m_RawValue = value;
                result = iParserContext.OutputFormat.Format(this);
            }
            break;
          case ETextTagMedia.RepeatedChar:
            {
              // The count comes from the register value resolved above when the tag is indirect,
              // and from Count otherwise, so "$-10" gives ten dashes.
              uint count;
              if (m_TextTag.Indirect)
              {
                count = elementNr;
              }
              else
              {
                count = m_TextTag.Count;
              }
              result = (new string(m_TextTag.RepeatedChar,(int)count));
            }
            break;
        }
        return result;
      }
      public ITextTag TextTag
      {
        get
        {
          return m_TextTag;
        }
      }
    #endregion interface ITextTagValue

  }
}
