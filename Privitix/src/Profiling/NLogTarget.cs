/*
 * Logs a CalcChannel's statistics to an NLog logger named "profiling." plus the channel name. One
 * TemplateParser renders the header once, the label template once for each LabelResult in sorted
 * order, and then the footer. Its variable callback fills channel-wide values from the CalcChannel
 * and per-label values from whichever result the loop has selected.
 */
using System;
using System.Linq;

using NLog;

namespace Privitix.Profiling
{
	public class NLogTarget : ILogTarget
	{
		private string m_strHeader = "[CHANNEL]  [CHANNEL_TIME]";
		private string m_strTemplate = "Time: [TIME] Count: [COUNT] Avg: [AVG_TIME] Max: [MAX_TIME]  [LABEL]";
		private string m_strFooter = "";
		private string m_strSortVar = null;


		public void Print(CalcChannel cc)
		{
			Logger nlg = LogManager.GetLogger("profiling." + cc.Name);
			// Shared with the callback below: it is null while the header is parsed, so per-label
			// variables render empty there, and after the loop it still holds the last result, so
			// the footer sees that label's values.
			CalcChannel.LabelResult currResult = null;

			Privitix.Text.TemplateParser p = new Privitix.Text.TemplateParser();
			p.ResolveVariable += (parser, strVariable) =>
				{
					string strValue = null;
					switch (strVariable) {
						case "CHANNEL":
							strValue = cc.Name;
							break;
						case "CHANNEL_TIME":
							strValue = cc.TotalChannelTime.TotalMilliseconds.ToString();
							break;
						case "CHANNEL_COUNT":
							strValue = cc.TotalCount.ToString();
							break;
						case "CHANNEL_COUNT_PER_MINUTE":
							strValue = cc.TotalCountPerMinute.ToString("N2");
							break;
						case "CHANNEL_USAGE":
							strValue = cc.TimeUsage.ToString("p");
							break;
						case "USAGE":
							strValue = currResult == null ? string.Empty : currResult.Usage.ToString("P");
							break;
						case "TIME":
							strValue = currResult == null ? string.Empty : currResult.Time.TotalMilliseconds.ToString();
							break;
						case "COUNT":
							strValue = currResult == null ? string.Empty : currResult.Count.ToString();
							break;
						case "COUNT_PER_MINUTE":
							strValue = currResult == null ? string.Empty : currResult.CountPerMinute.ToString("N2");
							break;
						case "LABEL":
							strValue = currResult == null ? string.Empty : currResult.Label;
							break;
						case "AVG_TIME":
							strValue = currResult == null ? string.Empty : currResult.AvgTime.TotalMilliseconds.ToString();
							break;
						case "MAX_TIME":
							strValue = currResult == null ? string.Empty : currResult.MaxTime.TotalMilliseconds.ToString();
							break;
						default:
							// Unknown variable names resolve to their own name instead of failing.
							strValue = strVariable;
							break;
					}
					return new Privitix.Text.TemplateVariable(strVariable, strValue, typeof(string));
				};


			// A null template skips its section entirely.
			if (TemplateHeader != null) {
				string strFooter = p.Parse(TemplateHeader);
				nlg.Info(strFooter);
			}

			if (TemplateLabel != null) {
				// Results returns a fresh copy of the channel's array, so the in-place sort below
				// leaves the channel's own order untouched.
				CalcChannel.LabelResult[] results = m_Sort(cc.Results, this.Sort);
				foreach (CalcChannel.LabelResult clr in results) {
					currResult = clr;
					string strLabel = p.Parse(TemplateLabel);
					nlg.Info(strLabel);
				}
			}

			if (TemplateFooter != null) {
				string strFooter = p.Parse(TemplateFooter);
				nlg.Info(strFooter);
			}



		}

		public void Print(string strChannel, string strMessage)
		{
			// Writes the message unformatted to the same per-channel logger name used by
			// Print(CalcChannel).
			Logger l = LogManager.GetLogger("profiling."+strChannel);

			l.Info(strMessage);
		}

		public string TemplateHeader
		{
			get
			{
				return m_strHeader;
			}
			set
			{
				m_strHeader = value;
			}
		}

		public string TemplateLabel
		{
			get
			{
				return m_strTemplate;
			}

			set
			{
				m_strTemplate = value;
			}
		}

		public string TemplateFooter
		{
			get
			{
				return m_strFooter;
			}
			set
			{
				m_strFooter = value;
			}
		}

		public string Sort
		{
			get
			{
				return m_strSortVar;
			}
			set
			{
				m_strSortVar = value;
			}
		}

		private static CalcChannel.LabelResult[] m_Sort(CalcChannel.LabelResult[] results, string sort)
		{
			CalcChannel.LabelResult[] retVal = results;

			// Brackets are stripped and the name is upper-cased, so "[time]" selects TIME; a null
			// sort falls through to the default.
			if (sort != null)
				sort = sort.Trim(new char[] { '[', ']' }).ToUpperInvariant();

			// Each case compares b to a, giving descending order, labels included; any
			// unrecognised name sorts by count.
			Array.Sort(retVal, (a, b) =>
			{
				switch (sort) {
					case "TIME":
						return b.Time.CompareTo(a.Time);
					case "COUNT":
						return b.Count.CompareTo(a.Count);
					case "LABEL":
						return string.Compare(b.Label, a.Label, StringComparison.InvariantCultureIgnoreCase);
					case "AVG_TIME":
						return b.AvgTime.CompareTo(a.AvgTime);
					case "MAX_TIME":
						return b.MaxTime.CompareTo(a.MaxTime);
					case "USAGE":
						return b.Usage.CompareTo(a.Usage);
					case "COUNT_PER_MINUTE":
						return b.CountPerMinute.CompareTo(a.CountPerMinute);
					default:
						return b.Count.CompareTo(a.Count);
				}
			});

			return retVal;
		}

		/// <summary>
		/// These members do nothing for this target.
		/// </summary>
		public void PrintPeek(CalcChannel cc)
		{
		}

		public void ClearTemporaryChannelData()
		{
		}

		public void UpdateFlushTime()
		{
		}
	}
}
