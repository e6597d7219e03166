/*
 * Pairs a PDP address with its value, either from objects already built or by parsing text. A
 * single "address+value" string is split on '+', and each part is turned into a new T and a new V
 * through their Create methods.
 */
using System;

namespace ElveRo.PcdWebServerSim
{
    public class PDPParameter<T, V>
        where T : PDP, new()
        where V : PDPValue<T>, new()
    {
        private T m_PDP;
        private V m_Value;

        public PDPParameter(T iPDP, V iValue)
        {
            m_PDP = iPDP;
            m_Value = iValue;
        }

        public PDPParameter(string iPDP)
        {
            string[] values = iPDP.Split(new char[] { '+' });
            // Exactly one '+' is required: "A+1+2" splits into three parts and "A" into one, and
            // both are rejected.
            if (values.Length != 2)
            {
                throw new EResponseException("PDP {0} without value", iPDP);
            }
            Parse_PDP_PDPValue(values[0], values[1]);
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
            m_PDP = new T();
            // The PDP is created first because V.Create receives it to interpret the value text.
            m_PDP.Create(iPDP);
            m_Value = new V();
            m_Value.Create(m_PDP, iValue);
        }
    }
}
