/*
 * Holds ten output format slots, each starting with its own new OutputFormat. The getter returns
 * the stored format's Clone, or null for an empty slot; the setter replaces the slot; both lock
 * the array.
 */
using System;

namespace ElveRo.PcdWebServerSim.classic
{
  public class OutputFormatStorage
  {
    private const int cCntFormats = 10;
    private IOutputFormat[] m_OutputFormats = new IOutputFormat[cCntFormats];

    public OutputFormatStorage()
    {
      for(int i = 0; i < m_OutputFormats.Length; ++i)
      {
        m_OutputFormats[i] = new OutputFormat();
      }
    }

    public IOutputFormat this[uint iIndex]
    {
      get
      {
        lock (m_OutputFormats)
        {
          return  m_OutputFormats[iIndex] != null ? (m_OutputFormats[iIndex] as ICloneable).Clone() as IOutputFormat : null;
        }
      }
      set
      {
        lock (m_OutputFormats)
        {
          m_OutputFormats[iIndex] = value;
        }
      }
    }
  }
}
