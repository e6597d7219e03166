/*
 * Produces the text a single text tag stands for when a page is parsed. GetValue first resolves
 * the element number, directly from the tag or, for an indirect tag, from the register it names.
 * It then formats the current local date or time, reads inputs, outputs, flags, timers, counters
 * or registers through the parser context, or repeats a character. For reads it stores the value
 * in m_RawValue before handing this object to the context's output format, so the value is
 * reachable through RawValue during formatting and stays there until the next read.
 */
using System;

using ElveRo.PcdWebServerSim.Interfaces;

namespace ElveRo.PcdWebServerSim.classic
{
  public class TextTagValue : ITextTagValue
  {
    #region private members
    protected ITextTag m_TextTag;
    protected object m_RawValue;
    #endregion

    #region constructors
    public TextTagValue(ITextTag iTextTag)
    {
      m_TextTag = iTextTag;
    }
    #endregion

    #region [ITextTagValue] members
    /// <summary>
    /// Null until GetValue performs a read; date, time and repeated-character tags leave it
    /// unchanged.
    /// </summary>
    public object RawValue
    {
      get
      {
        return m_RawValue;
      }
    }

    public string GetValue(IParserContext iParserContext)
    {
      // Include-text tags return an empty string before any register is read.
      if (ETextTagMedia.IncludeText == m_TextTag.Media)
      {
        return String.Empty;
      }

      uint xElementNr;
      if (m_TextTag.Indirect)
      {
        // Indirect addressing: with ElementNr 10 and register 10 holding 200, element 200 is read.
        xElementNr = (uint)iParserContext.ReadRegister(m_TextTag.ElementNr);
      }
      else
      {
        xElementNr = m_TextTag.ElementNr;
      }

      // Media without a case below return this empty string.
      string xValue = String.Empty;

      switch (m_TextTag.Media)
      {
        case ETextTagMedia.Time_hh:
          xValue = DateTime.Now.ToString("HH");
          break;
        case ETextTagMedia.Time_mm:
          xValue = DateTime.Now.ToString("mm");
          break;
        case ETextTagMedia.Time_ss:
          xValue = DateTime.Now.ToString("ss");
          break;
        case ETextTagMedia.Time_hhmmss:
          xValue = DateTime.Now.ToString("HH:mm:ss");
          break;
        case ETextTagMedia.Date_dd:
          xValue = DateTime.Now.ToString("dd");
          break;
        case ETextTagMedia.Date_mm:
          xValue = DateTime.Now.ToString("MM");
          break;
        case ETextTagMedia.Date_yy:
          xValue = DateTime.Now.ToString("yy");
          break;
        case ETextTagMedia.Date_ddmmyy:
          xValue = DateTime.Now.ToString("dd.MM.yy");
          break;
        case ETextTagMedia.Date_yymmdd:
          xValue = DateTime.Now.ToString("yy-MM-dd");
          break;
        case ETextTagMedia.Week_dd:
          int xutcweekday = DateEx.WeekDay(DateTime.Now);
          xValue = xutcweekday.ToString("00");
          break;
        case ETextTagMedia.Week_ww:
          int xutcweek = DateEx.ISOWeekNumber(DateTime.Now);
          xValue = xutcweek.ToString("00");
          break;
        case ETextTagMedia.Week_wwdd:
          // One DateTime.Now feeds both parts, so week and weekday cannot come from different
          // days; week 7, day 3 gives 07-03.
          DateTime xNow = DateTime.Now;
          int xutcweek2 = DateEx.ISOWeekNumber(xNow);
          int xutcweekday2 = DateEx.WeekDay(xNow);
          xValue = string.Format("{0:00}-{1:00}", xutcweek2, xutcweekday2);
          break;

        case ETextTagMedia.Input:
        case ETextTagMedia.Output:
          {
            bool xSetFlag = iParserContext.ReadIO(xElementNr);
            // Single bits are stored as uint 1 or 0 for the formatter.
            m_RawValue = xSetFlag ? (uint)1 : (uint)0;
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;
        case ETextTagMedia.Flag:
          {
            bool xSetFlag = iParserContext.ReadFlag(xElementNr);
            m_RawValue = xSetFlag ? (uint)1 : (uint)0;
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;
        case ETextTagMedia.Inputs8:
        case ETextTagMedia.Outputs8:
          {
            uint xCount = 0;
            // Packs eight consecutive elements, starting at xElementNr, into one value with the
            // first element as the most significant bit: states 1,0,0,0,0,0,0,1 give 129.
            for (int i = 7; i >= 0; i--)
            {
              bool xSetFlag = iParserContext.ReadIO(xElementNr++);
              xCount += (uint)(xSetFlag ? 1 : 0) << i;
            }
            m_RawValue = xCount;
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;
        case ETextTagMedia.Flags8:
          {
            uint xCount = 0;
            for (int i = 7; i >= 0; i--)
            {
              bool xSetFlag = iParserContext.ReadFlag(xElementNr++);
              xCount += (uint)(xSetFlag ? 1 : 0) << i;
            }
            m_RawValue = xCount;
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;

        case ETextTagMedia.Counter:
        case ETextTagMedia.Timer:
          {
            m_RawValue = (uint)iParserContext.ReadTC(xElementNr);
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;

        case ETextTagMedia.Register:
          {
            m_RawValue = (uint)iParserContext.ReadRegister(xElementNr);
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;

        case ETextTagMedia.RegisterAsAscii:
          {
            // The same register read as Register; the output format receives this object together
            // with its tag.
            m_RawValue = (uint)iParserContext.ReadRegister(xElementNr);
            xValue = iParserContext.OutputFormat.Format(this);
          }
          break;

        case ETextTagMedia.RepeatedChar:
          {
            uint xCount;
            if (m_TextTag.Indirect)
            {
              // For an indirect tag the resolved register value is the repeat count, so a register
              // holding 3 with '-' gives ---; otherwise the tag's Count is used.
              xCount = xElementNr;
            }
            else
            {
              xCount = m_TextTag.Count;
            }
            xValue = new string(m_TextTag.RepeatedChar, (int)xCount);
          }
          break;

      }//switch (m_TextTag.Media)

      return xValue;
    }

    public ITextTag TextTag
    {
      get
      {
        return m_TextTag;
      }
    }
    #endregion
  }
}
