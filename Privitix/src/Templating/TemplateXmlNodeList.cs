using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Privitix.Templating
{
	/// <summary>
	/// Nodes selected from a template node.
	/// </summary>
	public class TemplateXmlNodeList : IEnumerable<TemplateXmlNode>
	{
		/// <summary>
		/// Null is accepted; GetEnumerator then yields nothing.
		/// </summary>
		private XmlNodeList m_nodes;
		private XmlNamespaceManager m_nsManager;

		public TemplateXmlNodeList(XmlNodeList nodes, XmlNamespaceManager nsManager)
		{
			m_nodes = nodes;
			m_nsManager = nsManager;
		}

		/// <summary>
		/// Each pass over the list creates new wrappers, all sharing the one namespace manager.
		/// </summary>
		public IEnumerator<TemplateXmlNode> GetEnumerator()
		{
			if (m_nodes != null)
			{
				foreach (XmlNode node in m_nodes)
				{
					yield return new TemplateXmlNode(node, m_nsManager);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
