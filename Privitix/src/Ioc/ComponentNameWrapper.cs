using System;

namespace Privitix.Ioc
{
    /// <summary>
    /// Names the component a typed factory should create. Passed as a factory method argument, it
    /// is picked up by FactoryComponentSelectorByName. A type is named by its full name, which is
    /// the name LoadableInstaller registers loadables under.
    /// </summary>
    public class ComponentNameWrapper
    {
        private readonly string m_strName;

        public ComponentNameWrapper(string strName)
        {
            if (strName == null)
                throw new ArgumentNullException("strName");
            m_strName = strName;
        }

        public ComponentNameWrapper(Type type)
            : this(type.FullName)
        {
        }

        public string Name
        {
            get { return m_strName; }
        }
    }

    /// <summary>
    /// Names the component registered under the full name of T.
    /// </summary>
    public class ComponentNameWrapper<T> : ComponentNameWrapper
    {
        public ComponentNameWrapper()
            : base(typeof(T))
        {
        }
    }
}
