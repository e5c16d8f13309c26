using System;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter the user enters as a number.
	/// </summary>
	[Loadable(Installable = true, Description = "Report parameter entered as a number")]
	public class NumberSqlParameter : ReportSqlParameter
	{
		public NumberSqlParameter()
		{
		}

		public NumberSqlParameter(string strName, bool bMultiValue, Type dataType, double dblDefaultValue)
			: base(strName, bMultiValue, dataType)
		{
			// The default arrives as a double for every numeric data type and is passed through
			// ConvertValue before it is kept.
			DefaultValue = ConvertValue(dblDefaultValue);
		}

		public override string VirtualASCXFilePath
		{
			// The control used to enter the number in the parameter form.
			get { return "~/Reporting/Controls/NumberParameterInstanceControl.ascx"; }
		}
	}
}
