/*
 * Script wrapper for an XmlElement; all behaviour comes from the node base class.
 */
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRel.Online.Scripting
{
	public class XmlElementExposable : XmlNodeExposable
	{
		public XmlElementExposable(XmlElement xmlElement, XmlExposableResolver resolver)
			: base(xmlElement, resolver)
		{
		}
	}
}
