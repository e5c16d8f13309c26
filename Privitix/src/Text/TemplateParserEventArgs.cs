/*
 * Carries a template string as event data; the constructor sets it once because the setter is
 * private.
 */
using System;

namespace Privitix.Text
{
    public class TemplateParserEventArgs : EventArgs
    {
        private string m_strTemplate;

        public TemplateParserEventArgs(string strTemplate)
        {
            Template = strTemplate;
        }

        public String Template
        {
            get { return this.m_strTemplate; }
            private set { m_strTemplate = value; }
        }

    }
}
