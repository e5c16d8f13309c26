using System;

namespace WelmeRel.Online.Command.Template {
    /// <summary>
    /// Event data carrying one template string, set by the constructor and read-only to handlers.
    /// </summary>
    public class TemplateParserHexEventArgs : EventArgs {
        private string m_template;

        public TemplateParserHexEventArgs( string strTemplate ) {
            Template = strTemplate;
        }

        public string Template {
            get { return m_template; }
            private set { m_template = value; }
        }
    }
}
