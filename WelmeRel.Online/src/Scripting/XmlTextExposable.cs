/*
 * Wraps an XmlText node for scripts, adding nothing to the base XmlNodeExposable behavior.
 */
using System.Xml;

namespace WelmeRel.Online.Scripting
{
    public class XmlTextExposable : XmlNodeExposable
    {
        public XmlTextExposable(XmlText xmlText, XmlExposableResolver resolver)
            : base(xmlText, resolver) 
        {
        }
    }
}
