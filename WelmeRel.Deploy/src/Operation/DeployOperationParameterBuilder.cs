/*
 * Mutable helper that collects a key and a value through settable properties and turns them into
 * an immutable DeployOperationParameter via ToBag. ToBag throws ArgumentException if either is
 * still null.
 */
using System.Xml.Serialization;
using Privitix.Serialization;

namespace WelmeRel.Deploy.Operation
{
    public class DeployOperationParameterBuilder
    {
        public DeployOperationParameterBuilder()
        { }

        string m_strKey;
        public string Key
        {
            get
            {
                return m_strKey;
            }
            set
            {
                m_strKey = value;
            }
        }

        string m_strValue;
        public string Value
        {
            get
            {
                return m_strValue;
            }
            set
            {
                m_strValue = value;
            }
        }

        public DeployOperationParameter ToBag()
        {
            return new DeployOperationParameter(m_strKey, m_strValue);
        }
    }
}
