/*
 * Extends TemplateParser so that each variable the base resolves is rewritten through a Locale,
 * whose formatter is chosen by the variable's MeasureKey and ValueType.
 */
using System;
using Privitix.Localization;
using Privitix.Text;

namespace Privitix.Localization
{
    public class LocalizedTemplateParser : TemplateParser
    {
        private Locale m_Locale = null;

        public string Parse(string strTemplate, Locale locale)
        {
            // The locale is kept in a field so OnResolveVariable can reach it during parsing; it
            // stays set after Parse returns.
            m_Locale = locale;
            return Parse(strTemplate);
        }

        protected override TemplateVariable OnResolveVariable(TemplateParser sender, string strVariable)
        {
            TemplateVariable newVariable = base.OnResolveVariable(sender, strVariable);

            if (newVariable != null && m_Locale != null)
            {
                string strLocalized = m_Locale.LocalizeValue(newVariable.MeasureKey, newVariable.Value,
                    newVariable.ValueType);
                // A null result keeps the unlocalized variable as the base resolved it.
                if (strLocalized != null)
                {
                    newVariable = new TemplateVariable(newVariable.Key, strLocalized, newVariable.ValueType);
                }           
            }

            return newVariable;
        }
    }
}
