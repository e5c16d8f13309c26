using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Reflection;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Web.v3.Controls
{
    /// <summary>
    /// A report query parameter in a form ViewState can keep: its type and settings as text, the
    /// same values a query template export writes (type_name, assembly_name, param_name, multi,
    /// value_field, label_field, user_def_value, custom_value, data_type, default_value). ToParam
    /// makes the parameter again.
    /// </summary>
    [Serializable]
    public class ParamRepr
    {
        private Dictionary<string, string> m_dicProps = new Dictionary<string, string>();

        public ParamRepr(ReportSqlParameter param)
        {
            foreach (string strField in new string[] { "value_field", "label_field", "user_def_value", "custom_value" })
            {
                object oValue;
                if (param.Fields.TryGetValue(strField, out oValue) && oValue != null && !(oValue is DBNull))
                    m_dicProps[strField] = Convert.ToString(oValue, CultureInfo.InvariantCulture);
            }
            m_dicProps["type_name"] = param.GetType().FullName;
            m_dicProps["assembly_name"] = param.GetType().Assembly.GetName().Name;
            m_dicProps["param_name"] = param.Name;
            m_dicProps["multi"] = Convert.ToString(param.MultiValue, CultureInfo.InvariantCulture);
            m_dicProps["data_type"] = param.DataType.FullName;
            m_dicProps["default_value"] = Convert.ToString(param.DefaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A new instance of the parameter, loaded from the kept values.
        /// </summary>
        public ReportSqlParameter ToParam()
        {
            Dictionary<string, object> dicArgs = new Dictionary<string, object>();
            foreach (KeyValuePair<string, string> prop in m_dicProps)
                dicArgs[prop.Key] = prop.Value;
            return TypeManager.Load(new LoadableType(dicArgs, 0)) as ReportSqlParameter;
        }
    }
}
