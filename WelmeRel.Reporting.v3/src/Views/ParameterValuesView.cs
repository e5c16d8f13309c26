/*
 * Builds a display dictionary from report parameter values by replacing ID lists with readable
 * names. Parameters typed as tags, users and event rules are each resolved through their own
 * reader into an ArrayReportParameter of names. All other parameters are copied across unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Serialization;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting;
using WelmeRel.Reporting.v3.CoreExtensions;


namespace WelmeRel.Reporting.v3.Views
{
    [SerializeAttribute]
    public class ParameterValuesView: Dictionary<string, ReportParameter>
    {
        /// <summary>
        /// Translates values in the provided parameters into view values
        /// </summary>
        /// <param name="parameters"></param>
        public ParameterValuesView(ParameterValues parameters)
        {
            // Collects the names of the typed parameters already converted, so the final pass does
            // not overwrite their name arrays with the original values.
            List<string> lstFormattedParameters = new List<string>();
            foreach (string strParamName in parameters.GetParameterNamesByType(ParameterValues.TypedParameters.Tags.ToString()))
            {
                lstFormattedParameters.Add(strParamName);
                List<int> lstTagIDs = parameters.extractIDs(parameters[strParamName], null);
                // A reader is called only when IDs were found; an empty ID list gives an empty
                // ArrayReportParameter without a lookup.
                if (lstTagIDs.Count > 0)
                    this[strParamName] = new ArrayReportParameter((new UserTagReader()).GetByIDs(lstTagIDs).ToList().ConvertAll<object>(o => (object)o.Name).ToArray());
                else
                    this[strParamName] = new ArrayReportParameter();
            }

            foreach (string strParamName in parameters.GetParameterNamesByType(ParameterValues.TypedParameters.Users.ToString()))
            {
                lstFormattedParameters.Add(strParamName);
                List<int> lstUserIDs = parameters.extractIDs(parameters[strParamName], null);
                if (lstUserIDs.Count > 0)
                    this[strParamName] = new ArrayReportParameter((new GateUserReader()).GetUsersByIDs(lstUserIDs, 0, -1).ToList().ConvertAll<object>(o => (object)o.Name).ToArray());
                else
                    this[strParamName] = new ArrayReportParameter();
            }
            foreach (string strParamName in parameters.GetParameterNamesByType(ParameterValues.TypedParameters.EventRules.ToString()))
            {
                lstFormattedParameters.Add(strParamName);
                List<int> lstRuleIDs = parameters.extractIDs(parameters[strParamName], null);
                if (lstRuleIDs.Count > 0)
                    this[strParamName] = new ArrayReportParameter((new EventExpressionEvaluatorReaderExt()).GetRuleNames(lstRuleIDs).ToList().ConvertAll<object>(o => (object)o).ToArray());
                else
                    this[strParamName] = new ArrayReportParameter();
            }
            // Add other parameters
            parameters.ForEach((name, param) => { if (!lstFormattedParameters.Contains(name)) this[name] = param; });

        }
    }
}
