using System.Xml.Serialization;
using Privitix.Serialization;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// One cell of a region row template. Value is the cell text; "[Field]" parts and functions
	/// such as "$sum([Field])" in it are replaced by data of the row(s) the template is applied to.
	/// </summary>
	[Serialize]
	public class RegionColumn
	{
		private string m_strID;
		private string m_strValue;
		private string m_strFormat;
		private string m_strUnit;
		private Layout m_layout;
		private Layout m_alternateLayout;
		private string m_strColspan = "1";
		private bool m_bEscapeContent = true;

		public RegionColumn()
		{
		}

		/// <param name="strValue">Cell text (with expressions).</param>
		/// <param name="strFormat">Format of a single value (as in string.Format, "{0:0.00}"), or null.</param>
		/// <param name="strUnit">Measurement key the value is converted to (e.g. a distance key), or null.</param>
		/// <param name="layout">Style of the cell.</param>
		/// <param name="alternateLayout">Style of the cell on every second item row.</param>
		public RegionColumn(string strValue, string strFormat, string strUnit, Layout layout, Layout alternateLayout)
		{
			m_strValue = strValue;
			m_strFormat = strFormat;
			m_strUnit = strUnit;
			m_layout = layout;
			m_alternateLayout = alternateLayout;
		}

		[XmlAttribute("id")]
		[Serialize("id")]
		public string ID
		{
			get { return m_strID; }
			set { m_strID = value; }
		}

		[XmlAttribute("value")]
		[Serialize]
		public string Value
		{
			get { return m_strValue; }
			set { m_strValue = value; }
		}

		[XmlAttribute("format")]
		[Serialize]
		public string Format
		{
			get { return m_strFormat; }
			set { m_strFormat = value; }
		}

		[XmlAttribute("unit")]
		[Serialize]
		public string Unit
		{
			get { return m_strUnit; }
			set { m_strUnit = value; }
		}

		[XmlAttribute("colspan")]
		[Serialize]
		public string Colspan
		{
			get { return string.IsNullOrEmpty(m_strColspan) ? "1" : m_strColspan; }
			set { m_strColspan = value; }
		}

		/// <summary>
		/// False when the cell text is markup (HTML) rather than plain text.
		/// </summary>
		[XmlAttribute("escape")]
		[Serialize]
		public bool EscapeContent
		{
			get { return m_bEscapeContent; }
			set { m_bEscapeContent = value; }
		}

		[XmlElement("layout")]
		[Serialize]
		public Layout Layout
		{
			get
			{
				if (m_layout == null)
					m_layout = new Layout();
				return m_layout;
			}
			set { m_layout = value; }
		}

		[XmlElement("alternateLayout")]
		[Serialize]
		public Layout AlternateLayout
		{
			get
			{
				if (m_alternateLayout == null)
					m_alternateLayout = new Layout();
				return m_alternateLayout;
			}
			set { m_alternateLayout = value; }
		}
	}
}
