using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter with a fixed list of choices, kept in the custom_value field as lines of
	/// "label=value" (a line without '=' is both label and value).
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter with a fixed list of values")]
	public class CustomValueReportSqlParameter : ReportSqlParameter
	{
		public CustomValueReportSqlParameter()
		{
		}

		public CustomValueReportSqlParameter(string strName, bool bMultiValue, Type dataType, string strValues)
			: base(strName, bMultiValue, dataType)
		{
			SetField("custom_value", strValues);
		}

		/// <summary>
		/// The choices as entered ("label=value" lines).
		/// </summary>
		public string CustomValues
		{
			get { return GetField("custom_value"); }
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/CustomValueParameterInstanceControl.ascx"; }
		}

		public override IEnumerable<GenericParameterValue> GetValues(ParameterValues dependencyValues, string strScopeID)
		{
			string strValues = CustomValues;
			if (string.IsNullOrEmpty(strValues))
				yield break;

			foreach (string strLine in strValues.Split(new char[] { '\r', '\n', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string strItem = strLine.Trim();
				if (strItem.Length == 0)
					continue;
				int iEq = strItem.IndexOf('=');
				string strLabel = iEq < 0 ? strItem : strItem.Substring(0, iEq).Trim();
				string strValue = iEq < 0 ? strItem : strItem.Substring(iEq + 1).Trim();
				yield return new GenericParameterValue(strLabel, ConvertValue(strValue));
			}
		}
	}
}
