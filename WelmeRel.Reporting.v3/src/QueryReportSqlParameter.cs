using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter whose values come from another query: each result row gives a choice, its text
	/// from LabelField and its value from ValueField. The query name is kept in the
	/// user_def_value field of reportv3_query_parameter.
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter with values from a query")]
	public class QueryReportSqlParameter : ReportSqlParameter
	{
		public QueryReportSqlParameter()
		{
		}

		public QueryReportSqlParameter(string strName, bool bMultiValue, Type dataType, string strQuery, string strLabelField, string strValueField)
			: base(strName, bMultiValue, dataType)
		{
			SetField("user_def_value", strQuery);
			SetField("label_field", strLabelField);
			SetField("value_field", strValueField);
		}

		/// <summary>
		/// Name of the query that gives the values.
		/// </summary>
		public string Query
		{
			get { return GetField("user_def_value"); }
		}

		public string LabelField
		{
			get { return GetField("label_field"); }
		}

		public string ValueField
		{
			get { return GetField("value_field"); }
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/QueryParameterInstanceControl.ascx"; }
		}

		/// <summary>
		/// Runs the value query (with the given dependency values) and returns one choice per row.
		/// </summary>
		public override IEnumerable<GenericParameterValue> GetValues(ParameterValues dependencyValues, string strScopeID)
		{
			Query query = new CachedQueryReader().GetQuery(Query, strScopeID);
			if (query == null)
				throw new ReportingException(string.Format("Query '{0}' of parameter '{1}' was not found", Query, Name));

			DataSet ds = query.Execute(dependencyValues ?? new ParameterValues());
			List<GenericParameterValue> lstValues = new List<GenericParameterValue>();
			if (ds.Tables.Count > 0)
			{
				DataTable dt = ds.Tables[0];
				bool bHasLabel = LabelField != null && dt.Columns.Contains(LabelField);
				bool bHasValue = ValueField != null && dt.Columns.Contains(ValueField);
				foreach (DataRow row in dt.Rows)
				{
					object value = bHasValue ? row[ValueField] : row[0];
					object label = bHasLabel ? row[LabelField] : value;
					lstValues.Add(new GenericParameterValue(Convert.ToString(label is DBNull ? null : label, CultureInfo.InvariantCulture), ConvertValue(value)));
				}
			}
			return lstValues;
		}
	}
}
