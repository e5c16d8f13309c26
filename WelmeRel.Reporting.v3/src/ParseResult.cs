using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Localization;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A value an expression part resolved to.
	/// </summary>
	public class ResolvedValue
	{
		public ResolvedValue(string strKey, object value)
		{
			Key = strKey;
			Value = value is DBNull ? null : value;
		}

		public string Key { get; private set; }

		public object Value { get; private set; }
	}

	/// <summary>
	/// A parsed report expression: Template is the text with "{n}" where the n-th resolved value
	/// goes, e.g. "[Distance] km" gives "{0} km" and the distance.
	/// </summary>
	public class ParseResult
	{
		private readonly string m_strTemplate;
		private readonly List<ResolvedValue> m_lstValues;

		public ParseResult(string strTemplate, List<ResolvedValue> values)
		{
			m_strTemplate = strTemplate ?? string.Empty;
			m_lstValues = values ?? new List<ResolvedValue>();
		}

		public string Template
		{
			get { return m_strTemplate; }
		}

		public List<ResolvedValue> ResolvedValues
		{
			get { return m_lstValues; }
		}

		/// <summary>
		/// The text with each value formatted for the locale: times in its time zone, numbers in its
		/// culture, and numbers converted to the given measurement unit when one is given.
		/// </summary>
		public string Format(Locale locale, string strUnit)
		{
			object[] arrValues = new object[m_lstValues.Count];
			for (int i = 0; i < m_lstValues.Count; i++)
			{
				arrValues[i] = FormatValue(locale, m_lstValues[i].Value, strUnit);
			}
			return string.Format(CultureInfo.InvariantCulture, m_strTemplate, arrValues);
		}

		/// <summary>
		/// The text with each value in invariant form (for sorting and grouping).
		/// </summary>
		public string FormatInvariant()
		{
			object[] arrValues = new object[m_lstValues.Count];
			for (int i = 0; i < m_lstValues.Count; i++)
			{
				object value = m_lstValues[i].Value;
				if (value is DateTime)
					arrValues[i] = ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
				else
					arrValues[i] = Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			return string.Format(CultureInfo.InvariantCulture, m_strTemplate, arrValues);
		}

		public override string ToString()
		{
			return FormatInvariant();
		}

		/// <summary>
		/// One value as text for the locale.
		/// </summary>
		public static string FormatValue(Locale locale, object value, string strUnit)
		{
			if (value == null || value is DBNull)
				return string.Empty;

			if (locale == null)
			{
				if (value is DateTime)
					return ((DateTime)value).ToString("s", CultureInfo.InvariantCulture);
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}

			CultureInfo culture = locale.CultureInfo ?? CultureInfo.InvariantCulture;
			bool bHasUnit = !string.IsNullOrEmpty(strUnit) && locale.Measurement != null && locale.Measurement.HasConversion(strUnit);

			if (value is DateTime)
				return locale.FormatDateTime((DateTime)value);
			if (value is TimeSpan)
				return locale.FormatTimeSpan((TimeSpan)value, strUnit);
			if (value is bool)
				return locale.LocalizeValue(strUnit, value, typeof(bool), new FormatOptions()) ?? value.ToString();
			if (value is double || value is float || value is decimal)
			{
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (bHasUnit)
					return locale.LocalizeValue(strUnit, d, typeof(double), new FormatOptions()) ?? d.ToString("0.##", culture);
				return d.ToString("0.##", culture);
			}
			if (value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte)
			{
				if (bHasUnit)
				{
					double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
					return locale.LocalizeValue(strUnit, d, typeof(double), new FormatOptions()) ?? Convert.ToString(value, culture);
				}
				return Convert.ToString(value, culture);
			}
			return Convert.ToString(value, culture);
		}
	}
}
