/*
 * Maps string names to registered types and creates a new instance on each lookup. CommandFactory
 * narrows this to Command and only renames the calls.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.CS.PcdWebServerSim
{
    public class ClassFactory<C>
    {
        /// <summary>
        /// An unregistered name yields default(C), which is null for a reference type, instead of
        /// an exception. A registered type needs a public parameterless constructor for
        /// Activator.CreateInstance.
        /// </summary>
        public C GetInstance(String iClassName )
        {
            C result = default(C);
            Type type;
            if(m_Classes.TryGetValue(iClassName, out type))
            {
                result = (C)Activator.CreateInstance(type);
            }
            return result;
        }

        public bool ClassSupported(String iClassName)
        {
            return m_Classes.ContainsKey(iClassName);
        }

        /// <summary>
        /// IsSubclassOf rejects C itself, so only derived types can register. Registering the same
        /// name twice throws from Dictionary.Add.
        /// </summary>
        public void AddClass(string iClassName, Type iClassType)
        {
            //check type compatibility
            if (iClassType.IsSubclassOf(typeof(C)))
            {
                m_Classes.Add(iClassName, iClassType);
            }
            else
            {
                throw new Exception("class not supported");
            }
        }
        protected Dictionary<String, Type> m_Classes = new Dictionary<String, Type>();
    }
    
    public class CommandFactory : ClassFactory<Command>
    {
        public Command GetCommand(String iCommand)
        {
            return GetInstance(iCommand);
        }
        public bool CommandSupported(String iCommand)
        {
            return ClassSupported(iCommand);
        }
        public void AddCommand(string iClassName, Type iClassType)
        {
            AddClass(iClassName, iClassType);
        }
    }
}
