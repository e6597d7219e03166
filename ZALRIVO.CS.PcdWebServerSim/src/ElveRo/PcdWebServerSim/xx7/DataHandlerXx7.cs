/*
 * Chooses how a PDP's bytes are read or written in one xx7 memory block. One accessor per size and
 * one per special format are built up front over the same memory and byte order. GetAccesser picks
 * the format accessor for the four text and date formats and otherwise the size accessor.
 */
using System.Collections.Generic;

namespace ElveRo.PcdWebServerSim.xx7
{
    public class DataHandlerXx7 :
        DataHandler<PdpXx7, PdpValueXx7>
    {
        private Dictionary<PdpXx7.ESize, AccessBase<PdpXx7, PdpValueXx7>> m_SizeAccessers =
            new Dictionary<PdpXx7.ESize, AccessBase<PdpXx7, PdpValueXx7>>();
        private Dictionary<PdpXx7.EFormat, AccessBase<PdpXx7, PdpValueXx7>> m_FormatAccessers =
            new Dictionary<PdpXx7.EFormat, AccessBase<PdpXx7, PdpValueXx7>>();

        public DataHandlerXx7(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase)
            : base(iMemoryBase)
        {
            bool isLittleEndian = iMemoryBase.LittleEndian;
            //create BIT, BYTE, WORD and DWORD Tapper
            m_SizeAccessers.Add(PdpXx7.ESize.BIT, new AccessBit(iMemoryBase, isLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.BYTE, new AccessByte(iMemoryBase, isLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.WORD, new AccessWord(iMemoryBase, isLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.DWORD, new AccessDWord(iMemoryBase, isLittleEndian));

            //create S7String, SzString, Time_DT and Date_DT Tapper
            m_FormatAccessers.Add(PdpXx7.EFormat.S7String, new AccessS7String(iMemoryBase, isLittleEndian));
            m_FormatAccessers.Add(PdpXx7.EFormat.SzString, new AccessSzString(iMemoryBase, isLittleEndian));
            m_FormatAccessers.Add(PdpXx7.EFormat.Time_DT, new AccessDateTime(iMemoryBase, isLittleEndian));
            // Time_DT and Date_DT each get their own AccessDateTime instance.
            m_FormatAccessers.Add(PdpXx7.EFormat.Date_DT, new AccessDateTime(iMemoryBase, isLittleEndian));
        }

        protected override AccessBase<PdpXx7, PdpValueXx7> GetAccesser(PdpXx7 iPDP)
        {
            // Format is checked before size, so for example a Date_DT PDP uses AccessDateTime
            // whatever its Size.
            switch (iPDP.Format)
            {
                case PdpXx7.EFormat.Time_DT:
                case PdpXx7.EFormat.Date_DT:
                case PdpXx7.EFormat.S7String:
                case PdpXx7.EFormat.SzString:

                    return m_FormatAccessers[iPDP.Format];
                default:

                    // A size outside the four registered ones makes the indexer throw
                    // KeyNotFoundException.
                    return m_SizeAccessers[iPDP.Size];
            }
        }
    }
}
