using System;
using System.Globalization;
using System.Xml;

namespace Privitix.Templating
{
	/// <summary>
	/// A node of a template document. Child elements are found with the prefix "ggs", bound to the
	/// template namespace; a node that was not found wraps null (Node == null).
	/// </summary>
	public class TemplateXmlNode
	{
		/// <summary>
		/// Namespace of every element of a template document (the default namespace of the document).
		/// </summary>
		public const string NAMESPACE = "http://schemas.example/xml/";

		/// <summary>
		/// Prefix bound to NAMESPACE in XPath expressions.
		/// </summary>
		public const string PREFIX = "ggs";

		/// <summary>
		/// Attribute that marks an element written for a null value.
		/// </summary>
		internal const string NULL_ATTRIBUTE = "null";

		private XmlNode m_node;
		private XmlNamespaceManager m_nsManager;

		public TemplateXmlNode(XmlNode node, XmlNamespaceManager nsManager)
		{
			m_node = node;
			m_nsManager = nsManager;
		}

		/// <summary>
		/// The wrapped node, null when a selection found nothing.
		/// </summary>
		public XmlNode Node
		{
			get { return m_node; }
		}

		internal static XmlNamespaceManager CreateNamespaceManager(XmlNameTable nameTable)
		{
			XmlNamespaceManager nsManager = new XmlNamespaceManager(nameTable);
			nsManager.AddNamespace(PREFIX, NAMESPACE);
			return nsManager;
		}

		public TemplateXmlNodeList SelectNodes(string strXPath)
		{
			return new TemplateXmlNodeList(m_node == null ? null : m_node.SelectNodes(strXPath, m_nsManager), m_nsManager);
		}

		public TemplateXmlNode SelectSingleNode(string strXPath)
		{
			return new TemplateXmlNode(m_node == null ? null : m_node.SelectSingleNode(strXPath, m_nsManager), m_nsManager);
		}

		/// <summary>
		/// Value of this node. Throws TemplateException when the node is missing.
		/// </summary>
		public T ReadValue<T>()
		{
			if (m_node == null)
			{
				throw new TemplateException("Template node is missing");
			}
			return m_Convert<T>(m_node);
		}

		/// <summary>
		/// Value of the child element strName. Throws TemplateException when the element is missing.
		/// </summary>
		public T ReadValue<T>(string strName)
		{
			XmlNode child = m_Child(strName);
			if (child == null)
			{
				throw new TemplateException(string.Format("Template element '{0}' is missing{1}", strName,
					m_node == null ? string.Empty : " in '" + m_node.LocalName + "'"));
			}
			return m_Convert<T>(child);
		}

		/// <summary>
		/// Value of the child element strName, or defaultValue when the element is missing.
		/// </summary>
		public T ReadValue<T>(string strName, T defaultValue)
		{
			XmlNode child = m_Child(strName);
			if (child == null)
			{
				return defaultValue;
			}
			return m_Convert<T>(child);
		}

		private XmlNode m_Child(string strName)
		{
			if (m_node == null)
			{
				return null;
			}
			return m_node.SelectSingleNode(PREFIX + ":" + strName, m_nsManager);
		}

		private static T m_Convert<T>(XmlNode node)
		{
			XmlAttribute nullAttribute = node.Attributes == null ? null : node.Attributes[NULL_ATTRIBUTE];
			if (nullAttribute != null && nullAttribute.Value == "true")
			{
				return default(T);
			}
			return (T)FromXmlString(node.InnerText, typeof(T));
		}

		/// <summary>
		/// Converts a value written by TemplateXmlWriter back to the given type.
		/// </summary>
		internal static object FromXmlString(string strValue, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
			{
				return strValue;
			}

			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				if (string.IsNullOrEmpty(strValue))
				{
					return null;
				}
				type = underlying;
			}

			strValue = strValue.Trim();
			if (strValue.Length == 0)
			{
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			}

			if (type.IsEnum)
			{
				return Enum.Parse(type, strValue, true);
			}
			if (type == typeof(bool))
			{
				if (strValue == "1") return true;
				if (strValue == "0") return false;
				return bool.Parse(strValue);
			}
			if (type == typeof(Guid))
			{
				return new Guid(strValue);
			}
			if (type == typeof(DateTime))
			{
				return XmlConvert.ToDateTime(strValue, XmlDateTimeSerializationMode.RoundtripKind);
			}
			if (type == typeof(TimeSpan))
			{
				return XmlConvert.ToTimeSpan(strValue);
			}
			if (type == typeof(byte[]))
			{
				return Convert.FromBase64String(strValue);
			}
			if (type == typeof(double))
			{
				return XmlConvert.ToDouble(strValue);
			}
			if (type == typeof(float))
			{
				return XmlConvert.ToSingle(strValue);
			}
			return Convert.ChangeType(strValue, type, CultureInfo.InvariantCulture);
		}
	}
}
