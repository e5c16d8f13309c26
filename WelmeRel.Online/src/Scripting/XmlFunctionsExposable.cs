using System;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// xml functions
	/// </summary>
	/// <remarks>
	/// http://www.w3schools.com/XPath/xpath_functions.asp
	/// </remarks>
	[TopEditorObject("xml")]
	[EditorDescription("xml functions")]
	public class XmlFunctionsExposable : Exposable
	{
		/// <summary>
		/// Parses an XML string
		/// </summary>
		[EditorDescription("Returns a document object that represents the DOM tree of the XML source.")]
		public XmlDocumentExposable parseFromString(string strXml)
		{
			if (strXml == null)
				throw new ArgumentNullException("strXml");

			var doc = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities.
			doc.XmlResolver = null;
			// Malformed XML throws an XmlException to the script.
			doc.LoadXml(strXml);
			// Each parse gets its own resolver, so wrappers are never shared between documents.
			return new XmlDocumentExposable(doc, new XmlExposableResolver());
		}

		/// <summary>
		/// Returns a new empty xml document object
		/// </summary>
		[EditorDescription("Returns a new empty xml document object.")]
		public XmlDocumentExposable createDocument()
		{
			return new XmlDocumentExposable(new XmlDocument(), new XmlExposableResolver());
		}

		[HiddenFromEditor]
		public override string toJSON()
		{
			return base.toJSON();
		}
	}
}
