using System;
using System.Xml;

namespace WelmeRel.Online.Scripting
{
	internal class XmlExposableFactory
	{
		/// <summary>
		/// List of supported node types sorted in ascending order
		/// </summary>
		private static readonly XmlNodeType[] m_arrSupportedTypes;

		/// <summary>
		/// Static constructor of XmlExposableFactory
		/// </summary>
		static XmlExposableFactory()
		{
			// Only these three node types get wrappers; any other type must also be added here or
			// it is pruned.
			m_arrSupportedTypes = new XmlNodeType[3] { XmlNodeType.Element, XmlNodeType.Text, XmlNodeType.Document };
			
			// The list should be sorted for binary search
			Array.Sort<XmlNodeType>(m_arrSupportedTypes, (a, b) => { return a.CompareTo(b); });
		}

		/// <summary>
		/// Creates a node exposable class for the given xml node
		/// </summary>
		/// <param name="node">Xml node</param>
		/// <returns></returns>
		public static XmlNodeExposable CreateNodeExposable(XmlNode node, XmlExposableResolver resolver)
		{
			switch (node.NodeType)
			{
				case XmlNodeType.Element:
					return new XmlElementExposable((XmlElement)node, resolver);

				case XmlNodeType.Text:
					return new XmlTextExposable((XmlText)node, resolver);

				case XmlNodeType.Document:
					return new XmlDocumentExposable((XmlDocument)node, resolver);
			}

			// Other node types give null, so callers such as the document cast only supported
			// nodes.
			return null;
		}

		/// <summary>
		/// Returns true if node is supported, false otherwise
		/// </summary>
		public static bool IsSupported(XmlNode node)
		{
			if (node != null && Array.BinarySearch(m_arrSupportedTypes, node.NodeType) > -1)
				return true;

			return false;
		}
	}
}
