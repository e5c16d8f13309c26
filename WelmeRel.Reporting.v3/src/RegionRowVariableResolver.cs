using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Privitix.Text;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Resolves "[Field]" in a region template from the data row(s) it is applied to: an item row
	/// has one row, a header or footer has its group's rows. A plain field gives the first row's
	/// value; functions work over all rows (sum, avg, min, max, count, first, last) or, for an item
	/// row, its neighbours (prev, next). Names that are no data column are looked up in the report
	/// parameters and then through OnUnknownVariable.
	/// </summary>
	public class RegionRowVariableResolver : IReportFunctionVariableResolver
	{
		/// <summary>
		/// Must match the cases of ResolveFunction; SupportFunction checks this list,
		/// case-insensitively.
		/// </summary>
		private static readonly string[] FUNCTIONS = { "sum", "avg", "min", "max", "count", "first", "last", "prev", "next" };

		private readonly List<DataRowContainer> m_lstRows;
		private readonly ReportGenerationContext m_context;

		public event VariableResolvedEventHandler OnVariableResolved;
		public event CustomVariableResolveHandler OnUnknownVariable;

		public RegionRowVariableResolver(DataRowContainer row, ReportGenerationContext context)
		{
			m_lstRows = new List<DataRowContainer>();
			m_lstRows.Add(row);
			m_context = context;
		}

		public RegionRowVariableResolver(List<DataRowContainer> rows, ReportGenerationContext context)
		{
			// A null list becomes empty; every lookup then falls through to the parameters and the
			// unknown-variable handler.
			m_lstRows = rows ?? new List<DataRowContainer>();
			m_context = context;
		}

		public List<DataRowContainer> Rows
		{
			get { return m_lstRows; }
		}

		public ReportGenerationContext Context
		{
			get { return m_context; }
		}

		#region IReportFunctionVariableResolver Members

		/// <summary>
		/// The raw value of a field in the row at the index (null when the row or field is missing).
		/// </summary>
		public object GetValue(string key, int index)
		{
			object value;
			if (TryGetValue(key, index, out value))
				return value;
			return null;
		}

		public TemplateVariable this[string key]
		{
			// A plain field uses the first row.
			get { return ToVariable(key, GetValue(key, 0)); }
		}

		public TemplateVariable this[string key, string strFunction]
		{
			get { return ToVariable(key, ResolveFunction(key, strFunction)); }
		}

		public bool ContainsKey(string key)
		{
			object value;
			// Goes through TryGetValue, so a hit also raises OnVariableResolved.
			return TryGetValue(key, 0, out value);
		}

		public bool SupportFunction(string func)
		{
			return Array.IndexOf(FUNCTIONS, (func ?? string.Empty).ToLowerInvariant()) >= 0;
		}

		#endregion

		/// <summary>
		/// Value of a function over the rows (see the class summary); null for an unknown function.
		/// </summary>
		public object ResolveFunction(string key, string strFunction)
		{
			switch ((strFunction ?? string.Empty).ToLowerInvariant())
			{
				case "count":
					// The number of rows, whatever the key and whether its values are null.
					return m_lstRows.Count;
				case "first":
					return GetValue(key, 0);
				case "last":
					// With no rows the index is -1, so only parameters and the unknown-variable
					// handler can answer.
					return GetValue(key, m_lstRows.Count - 1);
				case "prev":
					// Only the first row's neighbours are used. ValueOf neither trims the key,
					// falls back to parameters nor raises OnVariableResolved.
					return m_lstRows.Count > 0 && m_lstRows[0].Previous != null ? ValueOf(m_lstRows[0].Previous(), key) : null;
				case "next":
					return m_lstRows.Count > 0 && m_lstRows[0].Next != null ? ValueOf(m_lstRows[0].Next(), key) : null;
				case "sum":
				case "avg":
				case "min":
				case "max":
					return Aggregate(key, strFunction.ToLowerInvariant());
				default:
					return null;
			}
		}

		private object Aggregate(string key, string strFunction)
		{
			double dSum = 0;
			int iCount = 0;
			object min = null;
			object max = null;
			bool bTimeSpan = false;
			for (int i = 0; i < m_lstRows.Count; i++)
			{
				object value = GetValue(key, i);
				// Nulls are skipped, so avg divides by the number of numeric values: 2, null, 4
				// give 3.
				if (value == null)
					continue;

				IComparable comparable = value as IComparable;
				if (comparable != null)
				{
					// Min and max keep the type of the first comparable value; values of another
					// type are never compared with it. Strings and dates count here too, not only
					// numbers.
					if (min == null || (min.GetType() == value.GetType() && comparable.CompareTo(min) < 0))
						min = value;
					if (max == null || (max.GetType() == value.GetType() && comparable.CompareTo(max) > 0))
						max = value;
				}

				// TimeSpans are added as seconds and make the sum and average a TimeSpan: 1 h and
				// 30 min give a sum of 01:30:00 and an average of 00:45:00. Plain numbers mixed in
				// are added as seconds.
				if (value is TimeSpan)
				{
					bTimeSpan = true;
					dSum += ((TimeSpan)value).TotalSeconds;
					iCount++;
				}
				else if (IsNumber(value))
				{
					dSum += Convert.ToDouble(value, CultureInfo.InvariantCulture);
					iCount++;
				}
			}

			switch (strFunction)
			{
				case "min":
					return min;
				case "max":
					return max;
				case "sum":
					// A sum over no numeric values is 0, while avg is null.
					return bTimeSpan ? (object)TimeSpan.FromSeconds(dSum) : dSum;
				default:
					if (iCount == 0)
						return null;
					return bTimeSpan ? (object)TimeSpan.FromSeconds(dSum / iCount) : dSum / iCount;
			}
		}

		private bool TryGetValue(string key, int index, out object value)
		{
			value = null;
			if (string.IsNullOrEmpty(key))
				return false;
			// Surrounding spaces are ignored, so " Amount " finds the column Amount.
			key = key.Trim();

			if (index >= 0 && index < m_lstRows.Count)
			{
				DataRow row = m_lstRows[index].DataRow;
				if (row != null && row.Table.Columns.Contains(key))
				{
					// A column that exists answers even when its value is DBNull, which becomes
					// null; it does not fall through to the parameters.
					value = row[key] is DBNull ? null : row[key];
					Resolved(key, value);
					return true;
				}
			}

			if (m_context != null && m_context.Parameters != null)
			{
				ParameterValues parameters = m_context.Parameters;
				// PeriodStart and PeriodEnd are taken from the "Period" parameter when it is a
				// PeroidicalParameter, before any parameter of that name.
				if ((string.Compare(key, "PeriodStart", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(key, "PeriodEnd", StringComparison.OrdinalIgnoreCase) == 0)
					&& parameters.ContainsParameter("Period"))
				{
					PeroidicalParameter period = parameters["Period"] as PeroidicalParameter;
					if (period != null)
					{
						value = string.Compare(key, "PeriodStart", StringComparison.OrdinalIgnoreCase) == 0 ? period.PeriodStart : period.PeriodEnd;
						Resolved(key, value);
						return true;
					}
				}
				if (parameters.ContainsParameter(key))
				{
					ReportParameter parameter = parameters[key];
					if (parameter is GenericReportParameter)
						value = ((GenericReportParameter)parameter).Value;
					else if (parameter is ArrayReportParameter)
						value = ((ArrayReportParameter)parameter).Value == null ? null : string.Join(", ", Array.ConvertAll(((ArrayReportParameter)parameter).Value, o => Convert.ToString(o, CultureInfo.InvariantCulture)));
					else if (parameter is TimeSpanReportParameter)
						value = ((TimeSpanReportParameter)parameter).TimeOfDay;
					else
						value = parameter == null ? null : parameter.ToString();
					// A parameter that is present counts as resolved even when its value is null.
					Resolved(key, value);
					return true;
				}
			}

			if (OnUnknownVariable != null)
			{
				value = OnUnknownVariable(key, index);
				// A null result from the handler counts as not found.
				if (value != null)
				{
					Resolved(key, value);
					return true;
				}
			}
			return false;
		}

		private void Resolved(string key, object value)
		{
			if (OnVariableResolved != null)
				OnVariableResolved(key, value);
		}

		private static object ValueOf(DataRowContainer row, string key)
		{
			if (row.DataRow == null || !row.DataRow.Table.Columns.Contains(key))
				return null;
			object value = row.DataRow[key];
			return value is DBNull ? null : value;
		}

		private TemplateVariable ToVariable(string key, object value)
		{
			// Formatted in the context's locale; without a context a null locale is passed.
			string strText = ParseResult.FormatValue(m_context != null ? m_context.Locale : null, value, null);
			// A null value is typed as string.
			return new TemplateVariable(key, strText, value == null ? typeof(string) : value.GetType());
		}

		private static bool IsNumber(object value)
		{
			// Only these numeric types are summed; a number held as a string is not.
			return value is double || value is float || value is decimal || value is int || value is long || value is short || value is byte || value is uint || value is ulong || value is ushort || value is sbyte;
		}
	}
}
