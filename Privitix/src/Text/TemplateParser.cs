/*
 * Expands a template string by replacing bracketed names, such as [yyyy], and function forms, such
 * as $name([arg]), with resolved values, copying all other text unchanged. Parse walks the
 * template with two regexes. MatchFirst picks whichever match starts earliest, and
 * OnResolveVariable tries the built-in date and time names before the ResolveVariable event. Each
 * top-level Parse clears and refills the lists exposed by ResolvedVariables and
 * UnresolvedVariables, and takes the clock value used by every date and time name in that call.
 * Resolvers may call Parse again on the same instance; nested calls share the lists and are
 * limited by a depth counter.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System;

namespace Privitix.Text
{
    public class TemplateParser
    {
        /// <summary>
        /// Initialized with an empty delegate so OnBeginParse can raise it without a null check
        /// when nothing is subscribed.
        /// </summary>
        public event EventHandler<TemplateParserEventArgs> BeginParse = delegate { };

        public delegate TemplateVariable ResolveVariableHandle(TemplateParser parser, string strVariable);
        /// <summary>
        /// Handlers return null for names they do not know; with several handlers attached, only
        /// the last one's return value is used, as with any multicast delegate.
        /// </summary>
        public event ResolveVariableHandle ResolveVariable;

        private List<TemplateVariable> m_lstResolvedVariables = new List<TemplateVariable>();
        private List<string> m_lstUnresolvedVariables = new List<string>();
        /// <summary>
        /// Reset by OnBeginParse, so every date or time name in one top-level Parse, nested calls
        /// included, reads the same instant.
        /// </summary>
        private DateTime m_currentTime = DateTime.Now;

        public string Parse(string strTemplate)
        {
            if (strTemplate == null)
            {
                throw new ArgumentException("Template may not be null");
            }

            if (m_iParseLevel == 0)
            {
                OnBeginParse(strTemplate);
                // Both lists are cleared at the start of each top-level Parse call.
                m_lstResolvedVariables.Clear();
                m_lstUnresolvedVariables.Clear();
            }

            // The depth limit stops resolvers that call Parse again from recursing forever. When
            // this throws, the level is restored first.
            if (++m_iParseLevel >= 50)
            {
                --m_iParseLevel;
                throw new Exception("TemplateParser Parse recursion too deep.");
            }

            try
            {

            StringBuilder builder = new StringBuilder();

            // Captures the text between [ and ]; the name may not contain a further [.
            Regex timestampsRxp = new Regex(@"\[([^\[]*)\]");
            // Matches $name([arg]) with optional whitespace around the parentheses; group 1 is the
            // name and group 2 the bracket contents.
            Regex functionRxp = new Regex(@"\$([\w_]+)\s*\(\s*\[([^\[]*)\]\s*\)");
            Regex[] regexes = new Regex[] { timestampsRxp, functionRxp };

            int iIndex = 0;
            for (; iIndex < strTemplate.Length;)
            {
                string variableName = null;

                Regex matchingRegex;
                Match match = MatchFirst(strTemplate, iIndex, regexes, out matchingRegex);
                if (match == null) { break; }

                // A function match starts at its $, so it wins over the bracket inside it: for
                // $sum([x]) the function match starts at 0 and the bracket match at 6, giving the
                // name x.sum.
                if(matchingRegex == functionRxp)
                {
                    string siDefName = match.Groups[1].Value;
                    variableName = match.Groups[2].Value;
                    if (variableName.Length > 0) variableName = variableName + "." + siDefName;
                }
                else
                {
                    variableName = match.Groups[1].Value;
                }

                if (iIndex != match.Index)
                {
                    string substr = strTemplate.Substring(iIndex, match.Index - iIndex);
                    builder.Append(substr);
                }
                // Matched text is always dropped from the output, resolved or not; [] and $f([])
                // give an empty name and vanish without a lookup.
                iIndex = match.Index + match.Length;

                if (variableName.Length > 0)
                {
                    TemplateVariable resStrOut = OnResolveVariable(this, variableName);
                    if (resStrOut != null)
                    {
                        builder.Append(resStrOut.Value.Trim());

                        if (!m_lstResolvedVariables.Contains(resStrOut)) { m_lstResolvedVariables.Add(resStrOut); }
                    }
                    else
                    {
                        if (!m_lstUnresolvedVariables.Contains(variableName)) { m_lstUnresolvedVariables.Add(variableName); }
                    }
                }
            }

            // Text after the last match, or the whole template when nothing matched, is copied
            // unchanged.
            builder.Append(strTemplate.Substring(iIndex));

            return builder.ToString();
            }
            finally
            {
                // The level is decremented on every exit, including exceptions.
                --m_iParseLevel;
            }
        }

        /// <summary>Returns a match such that the regex is the one that has the first capture result. Returns null if no match.</summary>
        /// <remarks>If two matches start at the same index, any can be returned.</remarks>
        private Match MatchFirst(string str, int iIndex, IEnumerable<Regex> regexes, out Regex matchingRegex)
        {
            Match first = null;
            matchingRegex = null;

            // Each regex searches from iIndex; because the test is strictly less, on equal start
            // indexes the regex earlier in the sequence is kept.
            foreach (Regex r in regexes)
            {
                Match m = r.Match(str, iIndex);

                if (m.Success && (first == null || m.Index < first.Index))
                {
                    first = m;
                    matchingRegex = r;
                }
            }

            return first;
        }

        /// <summary>Execute all registered variable resolvers.</summary>
        /// <remarks>If any resolver returns a resolved variable, that value is returned.</remarks>
        protected virtual TemplateVariable OnResolveVariable(TemplateParser sender, string strVariable)
        {
            // Built-in date and time names are tried first, so a ResolveVariable handler cannot
            // override names such as d or yyyy.
            TemplateVariable resolveResult = ResolveDateOrTimeVariable(sender, strVariable);

            if (resolveResult == null && ResolveVariable != null)
            {
                resolveResult = ResolveVariable(sender, strVariable);
            }

            return resolveResult;
        }

        protected virtual TemplateVariable ResolveDateOrTimeVariable(TemplateParser sender, string strName)
        {
            TemplateVariable result = null;
            // Names match case-sensitively, so M is month and m minute. Values have no leading
            // zeros: a year ending in 05 gives yy = 5, and h is Hour % 12, so both 0:00 and 12:00
            // give 0.
            switch (strName)
            {
                case "d":
                    result = new TemplateVariable(strName, m_currentTime.Day.ToString(), typeof(int));
                    break;
                case "M":
                    result = new TemplateVariable(strName, m_currentTime.Month.ToString(), typeof(int));
                    break;
                case "yy":
                    result = new TemplateVariable(strName, (m_currentTime.Year % 100).ToString(), typeof(int));
                    break;
                case "yyyy":
                    result = new TemplateVariable(strName, m_currentTime.Year.ToString(), typeof(int));
                    break;
                case "h":
                    result = new TemplateVariable(strName, (m_currentTime.Hour % 12).ToString(), typeof(int));
                    break;
                case "H":
                    result = new TemplateVariable(strName, m_currentTime.Hour.ToString(), typeof(int));
                    break;
                case "m":
                    result = new TemplateVariable(strName, m_currentTime.Minute.ToString(), typeof(int));
                    break;
                case "s":
                    result = new TemplateVariable(strName, m_currentTime.Second.ToString(), typeof(int));
                    break;
                case "AP":
                    // AP is passed to Privitix.Template.DateTimeFormatter as a format string; an
                    // empty result leaves the name unresolved.
                    String strAPValue = String.Format(new Privitix.Template.DateTimeFormatter(), "{0:" + strName + "}", m_currentTime);
                    if (strAPValue.Length > 0)
                    {
                        result = new TemplateVariable(strName, strAPValue, typeof(string));
                    }
                    break;
            }

            return result;
        }


        protected virtual void OnBeginParse(string strTemplate)
        {
            // Taken once per top-level Parse, before the lists are cleared.
            m_currentTime = DateTime.Now;
            BeginParse(this, new TemplateParserEventArgs(strTemplate));
        }


        /// <summary>
        /// Each call wraps the live list, so the view reflects later Parse calls.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<TemplateVariable> ResolvedVariables { get { return m_lstResolvedVariables.AsReadOnly(); } }
        public System.Collections.ObjectModel.ReadOnlyCollection<string> UnresolvedVariables { get { return m_lstUnresolvedVariables.AsReadOnly(); } }
        
        /// <summary>Keeps track of the Parse recursion depth level.</summary>
        private int m_iParseLevel = 0;
    }
}
