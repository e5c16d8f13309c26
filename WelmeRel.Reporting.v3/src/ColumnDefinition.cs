/*
 * Describes one report column for XML serialization: an expression, a title, an optional unit and
 * a sort order, each stored as an XML attribute. The public constructors require a non-empty
 * expression and title. The unit is recorded only when a non-empty value is given, and
 * IsUnitSpecified reports whether that has happened.
 */
using System;
using System.Xml.Serialization;

namespace WelmeRel.Reporting.v3
{
	public class ColumnDefinition
	{
		#region fields

		private string m_strTitle;
		private string m_strExpression;
		private string m_strUnit;
		/// <summary>
		/// Set to true by the Unit setter on the first non-empty value and never cleared, so a
		/// later null or empty assignment keeps both the old unit and this flag.
		/// </summary>
		private bool m_bIsUnitSpecified;

		/// <summary>
		/// A column stays unsorted until SortOrder is assigned.
		/// </summary>
		private ColumnSortOrder m_SortOrder = ColumnSortOrder.None;

		#endregion

		#region ctors

		internal ColumnDefinition()
		{
		}

		public ColumnDefinition(string expression, string title)
		{
			if (String.IsNullOrEmpty(expression))
				throw new ArgumentException("expression is null or empty.", "expression");

			if (String.IsNullOrEmpty(title))
				throw new ArgumentException("title is null or empty.", "title");

			Expression = expression;
			Title = title;
		}

        /// <summary>
        /// A null or empty unit is accepted here and leaves the unit unset.
        /// </summary>
        public ColumnDefinition(string expression, string title, string unit)
            : this(expression, title)
        {
			Unit = unit;
        }


		#endregion

		#region serialized properties

		/// <summary>
		/// The related database field expression that created this column.
		/// </summary>
		[XmlAttribute(AttributeName = "expression")]
		public string Expression
		{
			get
			{
				return m_strExpression;
			}
			set
			{
				m_strExpression = value;
			}
		}

		/// <summary>
		/// The title of this column.
		/// </summary>
		[XmlAttribute(AttributeName = "title")]
		public string Title
		{
			get
			{
				return m_strTitle;
			}
			set
			{
				m_strTitle = value;
			}
		}

		/// <summary>
		/// The unit of this column.
		/// </summary>
		[XmlAttribute(AttributeName = "unit")]
		public string Unit
        {
			get
            {
				return m_strUnit;
            }
			set
            {
				if (!String.IsNullOrEmpty(value))
				{
					m_strUnit = value;
					m_bIsUnitSpecified = true;
				}
            }
        }

		/// <summary>
		/// Has no setter, so XmlSerializer does not write it; after deserialization it follows from
		/// whether a non-empty unit attribute reached the Unit setter.
		/// </summary>
		public bool IsUnitSpecified
        {
			get
            {
				return m_bIsUnitSpecified;
            }
        }

		[XmlAttribute(AttributeName="sortOrder")]
		public ColumnSortOrder SortOrder
		{
			get
			{
				return m_SortOrder;
			}
			set
			{
				m_SortOrder = value;
			}
		}


		#endregion
	}
}
