using System;
using System.Globalization;
using System.Xml;

namespace Privitix.Templating
{
	/// <summary>
	/// Writes the object data of a template object. Elements are written in the template namespace;
	/// values are written culture-invariant so that TemplateXmlNode.ReadValue reads them back.
	/// </summary>
	public class TemplateXmlWriter
	{
		private XmlWriter m_writer;

		public TemplateXmlWriter(XmlWriter writer)
		{
			m_writer = writer;
		}

		/// <summary>
		/// The underlying writer, positioned inside the current element.
		/// </summary>
		public XmlWriter Writer
		{
			get { return m_writer; }
		}

		public void WriteStartElement(string strName)
		{
			m_writer.WriteStartElement(strName, TemplateXmlNode.NAMESPACE);
		}

		public void WriteEndElement()
		{
			m_writer.WriteEndElement();
		}

		public void WriteAttributeString(string strName, string strValue)
		{
			m_writer.WriteAttributeString(strName, strValue);
		}

		/// <summary>
		/// Writes the element strName holding value.
		/// </summary>
		public void WriteValue(string strName, object value)
		{
			WriteStartElement(strName);
			WriteValue(value);
			WriteEndElement();
		}

		/// <summary>
		/// Writes value as the content of the current element; null is marked with an attribute so
		/// that it reads back as null.
		/// </summary>
		public void WriteValue(object value)
		{
			if (value == null)
			{
				m_writer.WriteAttributeString(TemplateXmlNode.NULL_ATTRIBUTE, "true");
			}
			else
			{
				m_writer.WriteString(ToXmlString(value));
			}
		}

		internal static string ToXmlString(object value)
		{
			if (value is string)
			{
				return (string)value;
			}
			if (value is bool)
			{
				return XmlConvert.ToString((bool)value);
			}
			if (value is DateTime)
			{
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			}
			if (value is TimeSpan)
			{
				return XmlConvert.ToString((TimeSpan)value);
			}
			if (value is double)
			{
				return XmlConvert.ToString((double)value);
			}
			if (value is float)
			{
				return XmlConvert.ToString((float)value);
			}
			if (value is byte[])
			{
				return Convert.ToBase64String((byte[])value);
			}
			if (value is Enum)
			{
				return value.ToString();
			}
			IFormattable formattable = value as IFormattable;
			if (formattable != null)
			{
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			}
			return value.ToString();
		}
	}
}
