using System;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Limits report data to users, tags or event rules. The parameter is named after the kind it
	/// scopes (see ParameterValues.TypedParameters), which ParameterValues reads as TypedParameter.
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter that scopes the data (users, tags, event rules)")]
	public class DataScopeReportSqlParameter : QueryReportSqlParameter
	{
		public DataScopeReportSqlParameter()
		{
		}

		public DataScopeReportSqlParameter(string strName, bool bMultiValue, Type dataType, string strQuery, string strLabelField, string strValueField)
			: base(strName, bMultiValue, dataType, strQuery, strLabelField, strValueField)
		{
		}

		/// <summary>
		/// The kind of data the parameter scopes: Users, Tags or EventRules.
		/// </summary>
		public string TypedParameter
		{
			get { return Name; }
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/ScopingParameterInstanceControl.ascx"; }
		}
	}
}
