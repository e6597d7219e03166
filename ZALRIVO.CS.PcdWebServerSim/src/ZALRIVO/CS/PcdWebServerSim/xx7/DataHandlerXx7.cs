/*
 * Picks the accessor for an xx7 PDP over one memory image. The constructor builds one accessor per
 * size and one per special format, all sharing the image and its byte order. GetAccesser routes
 * the four special formats by format and every other PDP by size.
 */
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim.xx7
{
    public class DataHandlerXx7 : DataHandler<PdpXx7, PdpValueXx7>
    {
        private Dictionary<PdpXx7.ESize, AccessBase<PdpXx7, PdpValueXx7>> m_SizeAccessers = new Dictionary<PdpXx7.ESize, AccessBase<PdpXx7,PdpValueXx7>>();
        private Dictionary<PdpXx7.EFormat, AccessBase<PdpXx7, PdpValueXx7>> m_FormatAccessers = new Dictionary<PdpXx7.EFormat, AccessBase<PdpXx7, PdpValueXx7>>();

        public DataHandlerXx7(IMemoryBase<PdpXx7, PdpValueXx7> iMemoryBase) : base(iMemoryBase)
        {
            bool lLittleEndian = iMemoryBase.LittleEndian;

            m_SizeAccessers.Add(PdpXx7.ESize.BIT, new AccessBit(iMemoryBase, lLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.BYTE, new AccessByte(iMemoryBase, lLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.WORD, new AccessWord(iMemoryBase, lLittleEndian));
            m_SizeAccessers.Add(PdpXx7.ESize.DWORD, new AccessDWord(iMemoryBase, lLittleEndian));

            m_FormatAccessers.Add(PdpXx7.EFormat.S7String, new AccessS7String(iMemoryBase, lLittleEndian));
            m_FormatAccessers.Add(PdpXx7.EFormat.SzString, new AccessSzString(iMemoryBase, lLittleEndian));
            m_FormatAccessers.Add(PdpXx7.EFormat.Time_DT, new AccessDateTime(iMemoryBase, lLittleEndian));
            // Time_DT and Date_DT get separate AccessDateTime instances; AccessDateTime itself
            // adds the three-byte shift for Time_DT.
            m_FormatAccessers.Add(PdpXx7.EFormat.Date_DT, new AccessDateTime(iMemoryBase, lLittleEndian));
        }

        protected override AccessBase<PdpXx7, PdpValueXx7> GetAccesser(PdpXx7 iPDP)
        {
            // Format is checked first, so the Size of a string or date/time PDP is ignored. A size
            // with no entry throws KeyNotFoundException from the dictionary.
            switch (iPDP.Format)
            {
                case PdpXx7.EFormat.Time_DT:
                case PdpXx7.EFormat.Date_DT:
                case PdpXx7.EFormat.S7String:
                case PdpXx7.EFormat.SzString:
                        return m_FormatAccessers[iPDP.Format];
                default:
                        return m_SizeAccessers[iPDP.Size];
            }
        }
    }
}
