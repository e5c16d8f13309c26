using System;
using Privitix.Templating;

namespace WelmeRel.Archiving.Archives
{
    /// <summary>
    /// Archive of an object that goes through the template mechanism; the template record gives
    /// the object (ID and type) and the GUID it is known by on other systems.
    /// </summary>
    public class TemplateArchive : IArchive
    {
        private TemplateBag m_template;

        public TemplateArchive(TemplateBag template)
        {
            m_template = template;
        }

        public TemplateBag Template
        {
            get { return m_template; }
        }

        #region IArchive Members

        public int ArchiveID
        {
            get { return m_template.ObjectID; }
        }

        public int Revision
        {
            get { return m_template.TemplateVersion; }
        }

        Type IArchive.GetType()
        {
            return this.GetType();
        }

        #endregion
    }
}
