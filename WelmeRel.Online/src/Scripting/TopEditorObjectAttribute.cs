using System;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Marks an exposable class as a top-level script object and gives the global name scripts
    /// reach it under (e.g. "session", "trackPoint"). Read by ExposedItemInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class TopEditorObjectAttribute : Attribute
    {
        private string m_strName;

        public TopEditorObjectAttribute(string strName)
        {
            m_strName = strName;
        }

        public string Name
        {
            get { return m_strName; }
        }
    }
}
