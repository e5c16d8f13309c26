using System;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter the user types as text.
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter entered as text")]
	public class TextSqlParameter : ReportSqlParameter
	{
		public TextSqlParameter()
		{
		}

		public TextSqlParameter(string strName, bool bMultiValue, Type dataType, string strDefaultValue)
			: base(strName, bMultiValue, dataType)
		{
			// An empty default is stored as null, the same as having no default.
			DefaultValue = string.IsNullOrEmpty(strDefaultValue) ? null : strDefaultValue;
		}

		public override string VirtualASCXFilePath
		{
			get { return "~/Reporting/Controls/TextParameterInstanceControl.ascx"; }
		}
	}
}
