/*
 * Pairs a PDP with its value, built either from ready objects or by parsing a name and a value
 * text; the properties return whatever the constructor set.
 */
using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class PDPParameter <T,V> where T : PDP , new()
                                    where V : PDPValue<T>, new()
    {
        private T m_PDP = null;
        private V m_Value = null;

        public PDPParameter(T iPDP, V iValue)
        {
            m_PDP = iPDP;
            m_Value = iValue;
        }

        public PDPParameter(String iPDP)
        {
            char[] lDelimiters = { '+' };
            string[] lParameters = iPDP.Split(lDelimiters);
            // The single-string form needs exactly one '+': "A+1" works, while "A" or "A+1+2"
            // throws.
            if (lParameters.Length != 2)
            {
                throw new EResponseException("PDP {0} without value", iPDP);
            }
            Parse_PDP_PDPValue(lParameters[0], lParameters[1]);
        }

        public PDPParameter(string iPDP, string iValue)
        {
            Parse_PDP_PDPValue(iPDP, iValue);
        }

        public T PDP
        {
            get
            {
                return m_PDP;
            }
        }

        public V Value
        {
            get
            {
                return m_Value;
            }
        }

        protected void Parse_PDP_PDPValue(string iPDP, string iValue)
        {
           // The PDP is created first because the value's Create needs the parsed PDP along with
           // the text.
           m_PDP = new T();
           m_PDP.Create(iPDP);
           m_Value = new V();
           m_Value.Create(m_PDP, iValue);
        }
    }
}
