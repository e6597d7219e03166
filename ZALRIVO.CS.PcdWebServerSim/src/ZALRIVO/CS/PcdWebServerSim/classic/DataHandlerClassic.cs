/*
 * Chooses how a classic PDP is read or written in one memory base. Bit areas, single double-word
 * areas and data block arrays each get their own accessor, and texts split into raw and
 * interpreted access by format.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim.classic
{
    public class DataHandlerClassic : DataHandler<PdpClassic, PdpValueClassic>
    {
        Dictionary<PdpClassic.EArea, AccessBase<PdpClassic, PdpValueClassic>> m_AreaAccessers = new Dictionary<PdpClassic.EArea, AccessBase<PdpClassic, PdpValueClassic>>();
        AccessBase<PdpClassic, PdpValueClassic> m_TextAccessor;
        AccessBase<PdpClassic, PdpValueClassic> m_InterpretedTextAccessor;

        public DataHandlerClassic(IMemoryBase<PdpClassic, PdpValueClassic> iMemoryBase)
            : base(iMemoryBase)
        {
            // All accessors share the memory base and take its byte order, so every accessor swaps
            // bytes the same way.
            bool little = iMemoryBase.LittleEndian;
            m_AreaAccessers.Add(PdpClassic.EArea.Flags, new AccessBits(iMemoryBase,little));
            m_AreaAccessers.Add(PdpClassic.EArea.Inputs, new AccessBits(iMemoryBase,little));
            m_AreaAccessers.Add(PdpClassic.EArea.Outputs, new AccessBits(iMemoryBase,little));
            m_AreaAccessers.Add(PdpClassic.EArea.Registers, new AccessDWord(iMemoryBase, little));
            m_AreaAccessers.Add(PdpClassic.EArea.Counters, new AccessDWord(iMemoryBase, little));
            m_AreaAccessers.Add(PdpClassic.EArea.Timers, new AccessDWord(iMemoryBase, little));
            m_AreaAccessers.Add(PdpClassic.EArea.Datablocks, new AccessDWords(iMemoryBase, little));
            m_TextAccessor = new AccessText(iMemoryBase, little);
            m_InterpretedTextAccessor = new AccessInterpretedText(iMemoryBase, little);
        }

        protected override AccessBase<PdpClassic, PdpValueClassic> GetAccesser(PdpClassic iPDP)
        {
            AccessBase<PdpClassic, PdpValueClassic> accessor;
            // Texts are not in the area table. Format Text gives the raw string, and every other
            // format gives the interpreted text.
            if (PdpClassic.EArea.Texts == iPDP.Area)
            {
                if (PdpClassic.EFormat.Text == iPDP.Format)
                {
                    accessor = m_TextAccessor;
                }
                else
                {
                    accessor = m_InterpretedTextAccessor;
                }

            }
            else
            {
                // An area with no entry in the table, such as Status, throws KeyNotFoundException
                // from the indexer.
                accessor = m_AreaAccessers[iPDP.Area];
            }
            return accessor;
        }
    }
}
