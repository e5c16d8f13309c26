using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// xml document
	/// </summary>
	[EditorDescription("xml document")]
	public class XmlDocumentExposable : XmlNodeExposable
	{
		private readonly XmlDocument m_xmlDocument;

		public XmlDocumentExposable(XmlDocument xmlDocument, XmlExposableResolver resolver)
			: base(xmlDocument, resolver)
		{
			m_xmlDocument = xmlDocument;
			// Pruning runs before any child exposable is made, so the resolver only ever meets
			// element, text and document nodes.
			m_RemoveUnsupportedNodes();
		}

		private void m_RemoveUnsupportedNodes()
		{
			// removes unsupported types of nodes in advanced to avoid complexity
			Queue<XmlNode> queue = new Queue<XmlNode>();
			queue.Enqueue(m_xmlDocument);
			while (queue.Count > 0)
			{
				// get the next node
				XmlNode node = queue.Dequeue();

				// process each child node (on a copy, since children may be removed)
				foreach (XmlNode child in node.ChildNodes.Cast<XmlNode>().ToList())
				{
					// add supported nodes to the queue in order to process the
					// nodes below the supported ones
					if (XmlExposableFactory.IsSupported(child))
					{
						queue.Enqueue(child);
					}
					else
					{
						// remove unsupported nodes to avoid creating any
						// supporting class for them and to avoid queueing
						// the nodes below the removed node 
						node.RemoveChild(child);
					}
				}
			}
		}

		#region Exposable

		/// <summary>
		/// Returns the element that represents the root of the XML document tree. 
		/// If no root exists, null is returned.
		/// </summary>
		[EditorDescription("Returns the element that represents the root of the XML document tree. If no root exists, null is returned.")]
		public XmlElementExposable documentElement
		{
			get
			{
				// A document with no root gives null through the resolver.
				return (XmlElementExposable)this.GetResolver().GetExposable(m_xmlDocument.DocumentElement);
			}
		}

		/// <summary>
		/// Creates an element with the specified name.
		/// </summary>
		[EditorDescription("Creates an element with the specified name.")]
		public XmlElementExposable createElement(string strName)
		{
			// The new element is only created, not attached; the caller places it in the tree.
			return (XmlElementExposable)this.GetResolver().GetExposable(m_xmlDocument.CreateElement(strName));
		}

		/// <summary>
		/// Creates a text node with the specified content.
		/// </summary>
		[EditorDescription("Creates a text node with the specified content.")]
		public XmlTextExposable createTextNode(string strText)
		{
			return (XmlTextExposable)this.GetResolver().GetExposable(m_xmlDocument.CreateTextNode(strText));
		}

		/// <summary>
		/// Gets the markup representing this node and all its child nodes.
		/// </summary>
		[EditorDescription("Gets the markup representing this node and all its child nodes.")]
		public string outerXml
		{
			get { return m_xmlDocument.OuterXml; }
		}

		#endregion
	}
}
