/*
 * Picks the accessor used to read and write a classic PDP value in one memory base. The
 * constructor builds a separate accessor per area: an AccessBits for flags, inputs and outputs, an
 * AccessDWord for registers, counters and timers, and an AccessDWords for data blocks. It also
 * builds a plain and an interpreted text accessor, and all of them share the memory base and its
 * byte order. GetAccesser routes text requests by format and every other request by area.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ElveRo.PcdWebServerSim;

namespace ElveRo.PcdWebServerSim.classic
{
  [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "We don't care")]
  public class DataHandlerClassic : DataHandler<PdpClassic, PdpValueClassic>
  {
    #region private members
    private AccessBase<PdpClassic, PdpValueClassic> m_TextAccessor;
    private AccessBase<PdpClassic, PdpValueClassic> m_InterpretedTextAccessor;
    private Dictionary<PdpClassic.EArea, AccessBase<PdpClassic, PdpValueClassic>> m_AreaAccessers = new Dictionary<PdpClassic.EArea, AccessBase<PdpClassic, PdpValueClassic>>();
    #endregion

    #region construction and destruction
    #region Constructor Summary
    /// <summary>
    /// Initializes a new instance of the <see cref="DataHandlerClassic"/> class.
    /// </summary>
    /// <param name="iMemoryBase">The memory base.</param>
    public DataHandlerClassic(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase)
      : base(iMemoryBase)
    {
      // Byte order is read once here and passed to every accessor.
      bool xLittleEndian = iMemoryBase.LittleEndian;

      m_AreaAccessers.Add(PdpClassic.EArea.Flags, new AccessBits(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Inputs, new AccessBits(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Outputs, new AccessBits(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Registers, new AccessDWord(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Counters, new AccessDWord(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Timers, new AccessDWord(iMemoryBase, xLittleEndian));
      m_AreaAccessers.Add(PdpClassic.EArea.Datablocks, new AccessDWords(iMemoryBase, xLittleEndian));

      m_TextAccessor = new AccessText(iMemoryBase, xLittleEndian);
      m_InterpretedTextAccessor = new AccessInterpretedText(iMemoryBase, xLittleEndian);
    }
    #endregion
    #endregion construction and destruction

    #region overridden virtual
    protected override AccessBase<PdpClassic, PdpValueClassic> GetAccesser(PdpClassic iPDP)
    {
      // Texts has no entry in the area table; the plain Text format goes to the text accessor and
      // every other format to the interpreted one.
      if (PdpClassic.EArea.Texts == iPDP.Area)
      {
        if (PdpClassic.EFormat.Text == iPDP.Format)
        {
          return m_TextAccessor;
        }
        else
        {
          return m_InterpretedTextAccessor;
        }
      }

      // An area with no entry makes the indexer throw KeyNotFoundException.
      return m_AreaAccessers[iPDP.Area];
    }
    #endregion
  }
}
