/*
 * Event data that carries the Type of a changed complex property, such as FldFullName when a field
 * binding is renamed.
 */
namespace DalteRia.Toolkit
{
    using System;

    public class ComplexPropertyChangedEventArg : System.EventArgs
    {
        private System.Type m_typeProp;

        public ComplexPropertyChangedEventArg(System.Type typeProp)
        {
            m_typeProp = typeProp;
        }

        public System.Type PropertyType { get { return m_typeProp; } }
    }
}
