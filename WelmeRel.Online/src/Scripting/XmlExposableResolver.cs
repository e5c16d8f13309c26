using System.Collections.Generic;
using System.Xml;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// xml exposable resolver
	/// </summary>
	/// <seealso cref="http://xml4j.sourceforge.net/docs/api/org/apache/xml/serialize/SimpleNamespaceResolver.html"/>
	public class XmlExposableResolver
	{
		/// <summary>
		/// Each node maps to one wrapper, so scripts get the same object back for the same node.
		/// </summary>
		Dictionary<XmlNode, XmlNodeExposable> m_dic;

		/// <summary>
		/// Returns the xml node exposable for the given node
		/// </summary>
		/// <param name="node"></param>
		/// <returns>null if node is null</returns>
		public XmlNodeExposable GetExposable(XmlNode node)
		{
			XmlNodeExposable exposable = null;

			// search exposable else create it
			if (node != null && !m_dic.TryGetValue(node, out exposable))
			{
				exposable = XmlExposableFactory.CreateNodeExposable(node, this);
				// Null nodes are neither created nor stored, so the dictionary never holds a null
				// key.
				m_dic.Add(node, exposable);
			}

			return exposable;
		}

		public XmlExposableResolver()
		{
			// Reference equality keeps nodes with equal content as separate entries.
			m_dic = new Dictionary<XmlNode, XmlNodeExposable>(Privitix.Collections.ReferenceEqualityComparer<XmlNode>.Default);
		}
	}
}
