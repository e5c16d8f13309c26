/*
 * Custom-field CSV parser for users; it tells the base parser that rows are keyed by a "username"
 * column.
 */
using System.IO;

using WelmeRel.CustomFields;

namespace WelmeRel.Online.Batch.Parser
{
	public class CSVUserCustomFieldsUpdateParser : CSVCustomFieldsUpdateParser
	{
		public CSVUserCustomFieldsUpdateParser(Stream stream)
			: base(stream)
		{
		}

		protected override string ObjectName
		{
			get
			{
				return "username";
			}
		}
	}
}
