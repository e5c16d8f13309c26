using System;
using Privitix.Localization;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Settings of one report generation: the locale that formats values (time zone, units,
	/// culture), the report's parameters and the renderer's hook on cell text.
	/// </summary>
	public class ReportGenerationContext
	{
		/// <summary>
		/// Lets a renderer change a cell's text (e.g. strip markup) before it is stored.
		/// </summary>
		public delegate string SetCellContentHandler(RegionColumn column, string strContent);

		private Locale m_locale;

		public ReportGenerationContext()
		{
		}

		public ReportGenerationContext(Locale locale)
		{
			m_locale = locale;
		}

		/// <summary>
		/// The locale of the current session unless one was set.
		/// </summary>
		public Locale Locale
		{
			get
			{
				if (m_locale == null)
				{
					Privitix.Directory.Session session;
					if (Privitix.Directory.Session.TryGetCurrentSession(out session) && session != null)
						m_locale = session.Locale;
				}
				return m_locale;
			}
			set { m_locale = value; }
		}

		/// <summary>
		/// The parameters the report runs with; "[Name]" in a cell that is no data column gives the
		/// parameter's value ([PeriodStart]/[PeriodEnd] give the period).
		/// </summary>
		public ParameterValues Parameters { get; set; }

		/// <summary>
		/// Resolves names that are neither data columns nor parameters.
		/// </summary>
		public CustomVariableResolveHandler CustomVariableResolver { get; set; }

		public SetCellContentHandler OnSetCellContent { get; set; }

		/// <summary>
		/// The text of a template cell for the row(s) of the resolver.
		/// </summary>
		public virtual string FormatCell(RegionColumn column, RegionRowVariableResolver resolver)
		{
			string strContent = string.Empty;
			if (!string.IsNullOrEmpty(column.Value))
			{
				ParseResult result = new ReportExpressionParser(resolver).ParseReportExpression(column.Value, CustomVariableResolver);
				if (!string.IsNullOrEmpty(column.Format) && result.ResolvedValues.Count == 1 && result.Template.Trim() == "{0}")
				{
					object value = result.ResolvedValues[0].Value;
					try
					{
						strContent = string.Format(Locale != null ? (IFormatProvider)Locale.CultureInfo : System.Globalization.CultureInfo.InvariantCulture, column.Format, value);
					}
					catch (FormatException)
					{
						strContent = result.Format(Locale, column.Unit);
					}
				}
				else
				{
					strContent = result.Format(Locale, column.Unit);
				}
			}

			if (OnSetCellContent != null)
				strContent = OnSetCellContent(column, strContent);

			return strContent;
		}
	}
}
