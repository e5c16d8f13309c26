using System;
using System.Collections.Generic;
using WelmeRel.Reporting.v3.DAO;

namespace WelmeRel.Reporting.v3.CoreExtensions
{
	/// <summary>
	/// Event rule lookups the core reader lacks.
	/// </summary>
	public class EventExpressionEvaluatorReaderExt
	{
		/// <summary>
		/// Names of the event rules with the IDs (rules that do not exist are left out).
		/// </summary>
		public IEnumerable<string> GetRuleNames(List<int> lstRuleIDs)
		{
			List<string> lstNames = new List<string>();
			if (lstRuleIDs == null || lstRuleIDs.Count == 0)
				return lstNames;
			string strIn = string.Join(", ", lstRuleIDs.ConvertAll(i => "?").ToArray());
			foreach (Dictionary<string, object> row in new ParameterizedReaderDAO().Rows(
				"SELECT name FROM gate_event_expression_evaluator WHERE gate_event_expression_evaluator_id IN (" + strIn + ") ORDER BY name",
				lstRuleIDs.ConvertAll(i => (object)i).ToArray()))
			{
				lstNames.Add(Convert.ToString(row["name"]));
			}
			return lstNames;
		}
	}
}
