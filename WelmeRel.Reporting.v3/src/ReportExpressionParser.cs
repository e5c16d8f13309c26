using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Parses the text of a report template cell: "[Field]" and "$func([Field])" parts are
	/// replaced by "{n}" and their values are collected, literal text is kept. See
	/// RegionRowVariableResolver for the fields and functions.
	/// </summary>
	public class ReportExpressionParser
	{
		private static readonly Regex m_rgxToken = new Regex(@"\$(?'func'\w+)\s*\(\s*\[\s*(?'fvar'[^\[\]]*?)\s*\]\s*\)|\[\s*(?'var'[^\[\]]*?)\s*\]");

		private readonly IReportFunctionVariableResolver m_resolver;

		public ReportExpressionParser(IReportFunctionVariableResolver resolver)
		{
			if (resolver == null)
				throw new System.ArgumentNullException("resolver", "resolver is null.");
			m_resolver = resolver;
		}

		public IReportFunctionVariableResolver Resolver
		{
			get { return m_resolver; }
		}

		/// <summary>
		/// The expression with its values in invariant form.
		/// </summary>
		public string ParseExpression(string strExpression)
		{
			return ParseReportExpression(strExpression).FormatInvariant();
		}

		public ParseResult ParseReportExpression(string strExpression)
		{
			return ParseReportExpression(strExpression, null);
		}

		/// <param name="strExpression">The cell text.</param>
		/// <param name="customResolver">Resolves names the resolver does not know (may be null).</param>
		public ParseResult ParseReportExpression(string strExpression, CustomVariableResolveHandler customResolver)
		{
			List<ResolvedValue> lstValues = new List<ResolvedValue>();
			StringBuilder sbTemplate = new StringBuilder();
			if (string.IsNullOrEmpty(strExpression))
				return new ParseResult(string.Empty, lstValues);

			if (customResolver != null)
				m_resolver.OnUnknownVariable += customResolver;
			try
			{
				int iPos = 0;
				foreach (Match match in m_rgxToken.Matches(strExpression))
				{
					sbTemplate.Append(Escape(strExpression.Substring(iPos, match.Index - iPos)));
					iPos = match.Index + match.Length;

					object value;
					string strKey;
					if (match.Groups["func"].Success)
					{
						strKey = match.Groups["fvar"].Value;
						string strFunction = match.Groups["func"].Value;
						RegionRowVariableResolver rowResolver = m_resolver as RegionRowVariableResolver;
						if (rowResolver != null)
						{
							value = rowResolver.ResolveFunction(strKey, strFunction);
						}
						else
						{
							Privitix.Text.TemplateVariable variable = m_resolver.SupportFunction(strFunction) ? m_resolver[strKey, strFunction] : null;
							value = variable == null ? null : variable.Value;
						}
					}
					else
					{
						strKey = match.Groups["var"].Value;
						value = m_resolver.GetValue(strKey, 0);
					}

					sbTemplate.Append('{').Append(lstValues.Count).Append('}');
					lstValues.Add(new ResolvedValue(strKey, value));
				}
				sbTemplate.Append(Escape(strExpression.Substring(iPos)));
			}
			finally
			{
				if (customResolver != null)
					m_resolver.OnUnknownVariable -= customResolver;
			}

			return new ParseResult(sbTemplate.ToString(), lstValues);
		}

		private static string Escape(string strText)
		{
			return strText.Replace("{", "{{").Replace("}", "}}");
		}
	}
}
