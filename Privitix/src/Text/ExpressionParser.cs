using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Privitix.Text
{
    /// <summary>
    /// Evaluates the pieces ScriptParser finds in a template: plain variables with an optional
    /// "* literal" or "/ literal", simple predicates, and functions. Functions are applied by the
    /// resolver: IFunctionVariableResolver for one variable, IFunctionVariableResolverExt01 for
    /// several, IFunctionVariableResolverExt02 for a function over a sub-function. Unknown
    /// variables give empty text.
    /// </summary>
    public class ExpressionParser
    {
        private static readonly Regex varRegex = new Regex(
            @"^\[\s*(?'variable'[\w|\s]*?)\s*(?:(?'operation'\*|/)\s*(?'literal'[0-9]+(?:\.[0-9]*)?))?\s*\]$");

        private readonly IVariableResolver resolver;

        public ExpressionParser(IVariableResolver resolver)
        {
            if (resolver == null) throw new ArgumentNullException("resolver", "resolver is null.");
            this.resolver = resolver;
        }

        /// <summary>
        /// True when the resolver applies functions to several variables.
        /// </summary>
        public bool SupportCustomMultiFunction
        {
            get { return resolver is IFunctionVariableResolverExt01; }
        }

        /// <summary>
        /// True when the resolver applies a function over a sub-function.
        /// </summary>
        public bool SupportCustomCombinedFunction
        {
            get { return resolver is IFunctionVariableResolverExt02; }
        }

        public bool SupportFunction(string strFunction)
        {
            IFunctionVariableResolver functionResolver = resolver as IFunctionVariableResolver;
            return functionResolver != null && functionResolver.SupportFunction(strFunction);
        }

        public bool SupportCombinedFunction(string strFunction, string strSubFunction)
        {
            IFunctionVariableResolverExt02 combinedResolver = resolver as IFunctionVariableResolverExt02;
            return combinedResolver != null && combinedResolver.SupportCombinedFunction(strFunction, strSubFunction);
        }

        /// <summary>
        /// Value of the function applied to one variable.
        /// </summary>
        public string ParseFunction(string strVariable, string strFunction)
        {
            IFunctionVariableResolver functionResolver = resolver as IFunctionVariableResolver;
            if (functionResolver == null)
                return String.Empty;
            return m_value(functionResolver[strVariable.Trim(), strFunction]);
        }

        /// <summary>
        /// Value of the function applied to several variables.
        /// </summary>
        public string ParseFunction(string[] arrVariables, string strFunction)
        {
            IFunctionVariableResolverExt01 multiResolver = resolver as IFunctionVariableResolverExt01;
            if (multiResolver == null)
                return String.Empty;
            return m_value(multiResolver[arrVariables, strFunction]);
        }

        public string ParseCombinedFunction(string[] arrVariables, string strFunction, string strSubFunction)
        {
            IFunctionVariableResolverExt02 combinedResolver = resolver as IFunctionVariableResolverExt02;
            if (combinedResolver == null)
                return String.Empty;
            return m_value(combinedResolver[arrVariables, strFunction, strSubFunction]);
        }

        /// <summary>
        /// Evaluates "variable predicate literal" with predicate one of &lt;, &gt; and =. A quoted
        /// literal ('text') compares as text, otherwise both sides compare as numbers. Returns
        /// "true" when it holds and empty text when not (or when the variable is unknown), as the
        /// if/else pass reads a non-empty condition as true.
        /// </summary>
        public string ParseVariable(string strVariable, string strPredicate, string strLiteral)
        {
            strVariable = strVariable.Trim();
            if (!resolver.ContainsKey(strVariable))
                return String.Empty;
            string strValue = m_value(resolver[strVariable]);

            int iOrder;
            if (strLiteral.Length >= 2 && strLiteral.StartsWith("'") && strLiteral.EndsWith("'"))
            {
                iOrder = String.CompareOrdinal(strValue, strLiteral.Substring(1, strLiteral.Length - 2));
            }
            else
            {
                double dValue;
                if (!Double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                    return String.Empty;
                iOrder = dValue.CompareTo(Double.Parse(strLiteral, CultureInfo.InvariantCulture));
            }

            bool bResult;
            switch (strPredicate)
            {
                case "<":
                    bResult = iOrder < 0;
                    break;
                case ">":
                    bResult = iOrder > 0;
                    break;
                default:
                    bResult = iOrder == 0;
                    break;
            }
            return bResult ? "true" : String.Empty;
        }

        /// <summary>
        /// Value of "[variable]" or "[variable * literal]" / "[variable / literal]". With an
        /// operation the result is a double, otherwise the variable's text. An unknown variable,
        /// or an operation on a value that is not a number, gives empty text.
        /// </summary>
        public object ParseVariable(string strExpression)
        {
            Match match = varRegex.Match(strExpression.Trim());
            if (!match.Success)
                return String.Empty;

            string strVariable = match.Groups["variable"].Value.Trim();
            if (!resolver.ContainsKey(strVariable))
                return String.Empty;
            TemplateVariable variable = resolver[strVariable];
            string strValue = m_value(variable);

            if (match.Groups["operation"].Success)
            {
                double dValue;
                if (!Double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue))
                    return String.Empty;
                double dLiteral = Double.Parse(match.Groups["literal"].Value, CultureInfo.InvariantCulture);
                return match.Groups["operation"].Value == "*" ? dValue * dLiteral : dValue / dLiteral;
            }

            return strValue;
        }

        private static string m_value(TemplateVariable variable)
        {
            return variable != null ? variable.Value : String.Empty;
        }
    }
}
