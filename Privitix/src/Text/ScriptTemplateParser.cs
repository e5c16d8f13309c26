/*
 * Expands a template string in fixed passes, each a regex Replace whose result feeds the next. The
 * passes handle simple function calls, nested calls, multi-argument calls, comparison predicates,
 * if/else blocks, printf calls and [0xNN] byte escapes, and end with plain [variable] references.
 * Function, predicate and variable evaluation goes to an ExpressionParser built from the same
 * IVariableResolver that the if/else pass queries directly. DictionaryResolver looks variables up
 * in a supplied dictionary. NullResolver, used by the parameterless constructor, knows no
 * variables. Because each pass sees earlier output, text produced by a function can itself be
 * matched by the if, printf or variable passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using AT.MIN;

/* Supported features
 * 
 * Functions:
 * $func([var])
 * 
 * Custom functions:
 * $func([var], arg1, arg2, [var2])
 * 
 * apply a function on a function:
 * $func($subfunc([var1], param1))
 * 
 * Simple if:
 * [$if([var1] >10)]IF[$else]ELSE[$end]
 * [$if([$func([var1] >10])]IF[$else]ELSE[$end]
 * 
 */

namespace Privitix.Text
{
    public class DictionaryResolver : IVariableResolver
    {
        private readonly IDictionary<string, TemplateVariable> dict;

        public DictionaryResolver(IDictionary<string, TemplateVariable> dict)
        {
            this.dict = dict;
        }

        public TemplateVariable this[string key]
        {
            // A standard Dictionary throws KeyNotFoundException for a missing key; the if/else
            // pass calls ContainsKey first.
            get { return dict[key]; 
            } 
        }

        public bool ContainsKey(string key)
        {
            return dict.ContainsKey(key);
        }
    }

    /// <summary>
    /// ContainsKey is always false and the indexer always throws, so if blocks keyed on a
    /// [variable] take their else part.
    /// </summary>
    class NullResolver : IVariableResolver
    {
        public TemplateVariable this[string s]
        {
            get { throw new KeyNotFoundException(); }
        }

        public bool ContainsKey(string key)
        {
            return false;
        }
    }

    public class ScriptParser
    {
        /// <summary>
        /// Below regex is to find any string with 
        /// structure $funcion_name([variable]) or $func_name([variable]*literal) 
        /// spaces in between function and params are allowed: $func ( [var] * 2.0 )
        /// we can have
        /// $var    ($funcname([var]))
        /// $funcname([var]*val)
        /// $function($formatfunction(format1))
        /// </summary>
        private static readonly string funcMultiParam = @"\$(?'func'\w+)\((?'params'.*?)\)";
        private static readonly Regex fncMultiParamRegex = new Regex(funcMultiParam, RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches $func([var]) with an optional single * or / by a literal. For example,
        /// $round([price * 2.5]) gives func round, variable price, operation * and literal 2.5. The
        /// literal must start with a digit from 1 to 9, so [price * 0.5] does not match.
        /// </summary>
        private static readonly string fncExpr =
            @"\$(?'func'\w+)\(\[\s*(?'variable'\w*)\s*(?:(?'operation'\*|/)\s*(?'literal'[1-9]+[0-9]*(?:\.[0-9]*)?))?\s*\]\)";
        private static readonly Regex fncRegex = new Regex(fncExpr, RegexOptions.IgnoreCase);

        /// <summary>
        /// Below regex is to find simple predicates like [$if([var] > 10)]
        /// </summary>
        private static readonly String predicateExpr =
            @"\[\$if\(\s*\[(?'variable'\w+)\]\s*(?'predicate'[<>=])\s*(?'literal'[0-9]+|\'\w+\')\s*\)\]";
        private static readonly Regex predicateRegex = new Regex(predicateExpr, RegexOptions.IgnoreCase);

        /// <summary>
        /// Below regex is to search for string which matches the following structure
        /// [$if(condition)]IfCond[$else]ElseCond[$end]
        /// </summary>
        private static readonly string ifExpr =
            @"\[\$if\((?'condition'.*?)\)\](?'value'.*?)(?:\[\$else\](?'elsevalue'.*?))?\[\$end\]";
        private static readonly Regex ifRegex = new Regex(ifExpr, RegexOptions.IgnoreCase);

        /// <summary>
        /// Below regex is to find printf statements like [$printf("format", [var])], spaces in between are also allowed
        /// </summary>
        private static readonly String printfExpr =
            @"\[\$printf\(\s*""(?'format'.*?)""(?:\s*,\s*(?'parameter'\[\w*(?:\s*(?:\*|/)\s*[1-9]+[0-9]*(?:\.[0-9]*)?)?\]))*\)\s*\]";
        private static readonly Regex printfRegex = new Regex(printfExpr, RegexOptions.IgnoreCase);

        /// <summary>
        /// Below regex is just to find varibale names like [var]
        /// </summary>
        private static readonly String varExpr =
            @"\[\s*(?'variable'[\w|\s]*)\s*(?:(?'operation'\*|/)\s*(?'literal'[1-9]+[0-9]*(?:\.[0-9]*)?))?\s*\]";
        private static readonly Regex varRegex = new Regex(varExpr);

        /// <summary>
        /// Below regex is to find any string with 
        /// structure $funcion_name(subfunction([variable])) or $funcname ( $subfuncname ( [ var ] ) ) or $funcname($subfuncname([var]))
        /// </summary>
        private static readonly String fncCombinedFunction =
            @"\$(?'func'\w+)\(\$(?'subFunc'\w+)\(\[(?'params'.*?)\]\)\)";
        /// <summary>
        /// For example, $f($g([a], [b])) gives func f, subFunc g and params "a], [b", which the
        /// replacement splits and trims into a and b.
        /// </summary>
        private static readonly Regex fncCombinedFunctionRegex = new Regex(fncCombinedFunction, RegexOptions.IgnoreCase);

        private readonly IVariableResolver resolver;
        private readonly ExpressionParser expressionParser;

        public ScriptParser() : this(new NullResolver())
        {
        }

        public ScriptParser(IVariableResolver resolver)
        {
            if (resolver == null) throw new ArgumentNullException("resolver", "resolver is null.");
            this.resolver = resolver;
            this.expressionParser = new ExpressionParser(resolver);
        }

        public String ParseExpression(String strTemplate)
        {
            // An empty template matches none of the patterns and comes back empty.
            if (strTemplate == null) throw new ArgumentNullException("strTemplate", "strTemplate is null.");
            return m_buildTemplate(strTemplate);
            
        }

        private String m_buildTemplate(String strTemplate)
        {
            // Only the first match's function name is checked for support. If it is supported,
            // Replace rewrites every match, passing just the variable and function names.
            var fnc = fncRegex.Match(strTemplate);
            if (fnc.Success && fnc.Groups["func"] != null)
            {
                var funcname = fnc.Groups["func"].ToString().ToLowerInvariant();
                if (expressionParser.SupportFunction(funcname))
                {
                    strTemplate = fncRegex.Replace(strTemplate, delegate(Match m)
                    {
                        var variablename = m.Groups["variable"].ToString();
                        var functionname = m.Groups["func"].ToString();
                        return this.expressionParser.ParseFunction(variablename, functionname);
                    });
                }
            }

            // Nested calls are handled only when the expression parser opts in. Each match's
            // comma-separated parameters lose surrounding spaces and brackets before evaluation.
            if (expressionParser.SupportCustomCombinedFunction)
            {
                var combinedFunc = fncCombinedFunctionRegex.Match(strTemplate);
                if (combinedFunc.Success && combinedFunc.Groups["func"] != null && combinedFunc.Groups["subFunc"] != null && combinedFunc.Groups["params"] != null)
                {
                    var funcName = combinedFunc.Groups["func"].ToString().ToLower();
                    var subFunc = combinedFunc.Groups["subFunc"].ToString().ToLower();
                    if (expressionParser.SupportCombinedFunction(funcName, subFunc))
                    {
                        strTemplate = fncCombinedFunctionRegex.Replace(strTemplate, delegate(Match m)
                        {
                            var parameters = m.Groups["params"].ToString().Split(',');
                            for (int i = 0; i < parameters.Length; i++)
                                parameters[i] = parameters[i].Trim().Trim(new[] { '[', ']' });
                            var comboFuncName = m.Groups["func"].ToString();
                            var subfuncName = m.Groups["subFunc"].ToString();
                            return this.expressionParser.ParseCombinedFunction(parameters, comboFuncName, subfuncName);
                        });
                    }
                }
            }

            if (expressionParser.SupportCustomMultiFunction)
            {
                // Params stop at the first ')', so $f([a], 10) gives a and 10. As above, only the
                // first match's name is checked for support.
                var funcMulti = fncMultiParamRegex.Match(strTemplate);
                if (funcMulti.Success && funcMulti.Groups["func"] != null && funcMulti.Groups["params"] != null)
                {
                    var funcName = funcMulti.Groups["func"].ToString().ToLower();
                    if (expressionParser.SupportFunction(funcName))
                    {
                        strTemplate = fncMultiParamRegex.Replace(strTemplate, delegate(Match m)
                        {
                            var parameters = m.Groups["params"].ToString().Split(',');
                            for (int i = 0; i < parameters.Length; i++)
                                parameters[i] = parameters[i].Trim().Trim(new[] { '[', ']' });
                            var functionname = m.Groups["func"].ToString();
                            return this.expressionParser.ParseFunction(parameters, functionname);
                        });
                    }
                }
            }

            // Rewrites [$if([qty] > 10)] into [$if(result)], where result is the parser's text for
            // the comparison, so the if/else pass below decides on that text.
            strTemplate = predicateRegex.Replace(strTemplate, delegate(Match m)
            {
                var variablename = m.Groups["variable"].ToString();
                var operation = m.Groups["predicate"].ToString();
                var literal = m.Groups["literal"].ToString();
                string ret = this.expressionParser.ParseVariable(variablename, operation, literal);
                return string.Format("[$if({0})]", ret);
            });

            strTemplate = ifRegex.Replace(strTemplate, delegate(Match m)
            {
                var condition = m.Groups["condition"].ToString();
                var value = m.Groups["value"].ToString();
                var elsevalue = m.Groups["elsevalue"].ToString();

                // A condition still holding a [variable] is true only if the resolver has that
                // variable with a non-empty value. Otherwise any non-empty condition text, such as
                // a rewritten predicate, counts as true, and only an empty one selects the else
                // part. A missing else part yields an empty string.
                Match conditionMatch = Regex.Match(condition, @"\[(?'variable'\w*)\]");
                if (conditionMatch.Success)
                {
                    var result = conditionMatch.Groups["variable"].ToString();
                    if (!resolver.ContainsKey(result) || string.IsNullOrEmpty(resolver[result].Value))
                    {
                        value = elsevalue;
                    }
                }
                else
                {
                    if (condition.Length == 0)
                    {
                        value = elsevalue;
                    }
                }

                return value;
            });

            // Runs before the variable pass, which would otherwise replace the [var] arguments
            // inside the call. Each argument is evaluated by the parser and formatted C-style with
            // invariant number formatting.
            strTemplate = printfRegex.Replace(strTemplate, delegate(Match m)
            {
                object[] parameters = this.resolveParameters(m);
                return AT.MIN.Tools.sprintf(CultureInfo.InvariantCulture.NumberFormat, 
                    m.Groups["format"].Value, parameters);
            });


            // Turns [0xNN] into the single character with that code, so [0x0A] becomes a line
            // feed. Two hex digits limit the code to 0 through 255.
            MatchEvaluator binReplace = delegate(Match match) 
                {
                    var input = match.Groups["byte"].ToString();
                    byte value = (byte) int.Parse(input.Substring(2),NumberStyles.HexNumber);
                    return new string((char) value, 1);
                };

            // Runs before the variable pass because varRegex would otherwise treat [0x0A] as a
            // variable named 0x0A.
            strTemplate = Regex.Replace(strTemplate, @"\[(?'byte'0x[0-9A-Fa-f]{2})\]", binReplace);

            // Each remaining bracket, including its optional * or / literal, goes to the parser
            // whole. Doubles are printed with %f in the invariant culture, so the decimal
            // separator is a dot. Other results get their byte escapes expanded.
            strTemplate = varRegex.Replace(strTemplate, delegate(Match match)
            {
                String variableValue = String.Empty;
                object result = this.expressionParser.ParseVariable(match.Value);
                if (result is double)
                    variableValue = AT.MIN.Tools.sprintf(CultureInfo.InvariantCulture.NumberFormat, "%f", result);
                else
                    variableValue = Regex.Replace(result.ToString(), @"\[(?'byte'0x[0-9A-Fa-f]{2})\]", binReplace);

                return variableValue;
            });

            return strTemplate;
        }

        /// <summary>
        /// Same conversion as the variable pass but without byte-escape expansion.
        /// </summary>
        private String m_extractVariable(Match m)
        {
            String variableValue = String.Empty;
            object result = this.expressionParser.ParseVariable(m.Value);
            if (result is double)
            {
                variableValue = AT.MIN.Tools.sprintf(CultureInfo.InvariantCulture.NumberFormat, "%f", result);
            }
            else
            {
                variableValue = result.ToString();
            }
            return variableValue;
        }

        /// <summary>
        /// Returns an empty array when the printf call has no parameters.
        /// </summary>
        private object[] resolveParameters(Match m)
        {
            List<object> parameters = new List<object>();
            foreach (Capture param in m.Groups["parameter"].Captures)
            {
                parameters.Add(this.expressionParser.ParseVariable(param.Value));
            }

            return parameters.ToArray();
        }
    }
}
