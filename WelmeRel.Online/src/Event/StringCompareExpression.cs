/*
 * Event expression that tests the string value of one message field against a compare string
 * stored in its DAO. For EQUAL and NOT_EQUAL the compare string is a regular expression that must
 * match the whole value; the other operators use String.CompareTo, which follows the current
 * culture. A successful Evaluate keeps the matched record as an argument, and Resolve later uses
 * it to fill the field's template variable, so Resolve reflects the last match. The compare string
 * also round-trips through template XML export and import.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Text.RegularExpressions;
using WelmeRel.Online.Message;

using Privitix.Text;
using Privitix.Templating;

using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using Privitix.Reflection;

namespace WelmeRel.Online.Event
{
	[Loadable(Installable=true,Description="String compare")]
	public class StringCompareExpression : MessageEventExpression
	{
		/// <summary>
		/// Built on the first read and then kept.
		/// </summary>
		private List<TemplateVariable> m_listSupportedVariables;
		/// <summary>
		/// Null until the first match; a failed evaluation does not reset it, so Resolve can still
		/// return an earlier message's value.
		/// </summary>
		private List<EventArgumentWriter> m_ListArgs = null;
		private string m_strMessageFieldLocaleKey;
        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

		public StringCompareExpression() : base()
		{
			// The DAO property below casts this object back to StringCompareExpressionDAO.
			SetDaoObject(GateDAOFactory.GetDAOFactory().GetStringCompareExpressionDAO());
		}
		
		public override bool Evaluate(GateMessage gmToProcess)
		{
			bool bReturn = false;
			GateMessageRecord record = gmToProcess.GetRecordByMessageField(MessageFieldID);
			// A missing record, or one whose data is not a string, evaluates to false.
			if (record != null && record.RecordData.DataType.Equals(typeof(string)))
			{
				string strRecordValue = (string)record.RecordData.Data;
				
				bReturn = m_CheckValue(strRecordValue);
				if (bReturn)
				{
					m_ListArgs = new List<EventArgumentWriter>();
					// The description reads "field name: value", so a field Name holding x gives
					// "Name: x".
					m_ListArgs.Add(new EventArgumentWriter(
						string.Format("{0}: {1}", record.Field.Name, record.RecordData.Data), 
						record.RecordData.Data, record.Field.LocaleKey));
				}
			}
			return bReturn;
		}
		
		private bool m_CheckValue(string strValue)
		{
			bool bReturn = false;
			string strCompare = this.DAO.CompareString;
			
			// A null value fails for every operator, NOT_EQUAL included.
			if (strValue == null) return false;

			// A match counts only when it covers the whole value: pattern "AB.*" accepts "ABC",
			// but in "XABC" it matches only "ABC", so the result is false.
			if (RelationalOperator == RelationalOperator.EQUAL || RelationalOperator == RelationalOperator.NOT_EQUAL)
			{				
				// An invalid pattern makes Regex.Matches throw an ArgumentException, and a null
				// pattern an ArgumentNullException.
				foreach (Match m in Regex.Matches(strValue, strCompare))
				{
					if (m.ToString() == strValue)
					{
						bReturn = true;
						break;
					}
				}
				// NOT_EQUAL is the inverse of the whole-value match.
				if (RelationalOperator == RelationalOperator.NOT_EQUAL)
					bReturn = !bReturn;
			}
			else
			{
				// Operators not listed here leave the result false.
				switch (RelationalOperator)
				{
					case(RelationalOperator.GREATER) :		bReturn = strValue.CompareTo(strCompare) > 0; break;
					case(RelationalOperator.GREATER_OR_EQUAL) :	bReturn = strValue.CompareTo(strCompare) >= 0; break;
					case(RelationalOperator.LESS) :			bReturn = strValue.CompareTo(strCompare) < 0; break;
					case(RelationalOperator.LESS_OR_EQUAL) :	bReturn = strValue.CompareTo(strCompare) <= 0; break;
				}
			}
			return bReturn;
		}

		#region -- Properties --
		public override string Name
		{
			get
			{
				return "String compare";
			}
		}

		public override string VirtualASCXFilePath
		{
			get
			{
				return "~/WebControls/EventExpressions/StringCompareExpressionControl.ascx";
			}
		}

		public string CompareString
		{
			get{return DAO.CompareString;}
			set{DAO.CompareString = value;}
		}

		protected StringCompareExpressionDAO DAO
		{
			get{return (StringCompareExpressionDAO)DaoBaseObject;}
		}

		/// <summary>
		/// The hash comes from the concatenated text of compare string, operator and field id; a
		/// null compare string throws here.
		/// </summary>
		public override int GetHashCode()
		{
			string strToHash = DAO.CompareString.ToString() + RelationalOperator.ToString() + MessageFieldID.ToString();
			return strToHash.GetHashCode();
		}
						#endregion

		#region ITemplateVariableResolver Members

		public override List<TemplateVariable> SupportedVariables
		{
			get 
			{
				if (m_listSupportedVariables == null)
				{
					m_listSupportedVariables = new List<TemplateVariable>();
					// With no message field set, the list stays empty and, being cached, stays
					// empty.
					if (MessageField.HasValue)
					{
						m_listSupportedVariables.Add(new TemplateVariable(MessageField.Value.LocaleKey, string.Empty, typeof(string), string.Empty));
					}
				}
				return m_listSupportedVariables;
			}
		}

		/// <summary>
		/// Variable names match case-insensitively. An unknown name returns null, and a known one
		/// returns the bare supported variable unless a stored string argument with the same
		/// localization key supplies a value.
		/// </summary>
		public override TemplateVariable Resolve(TemplateParser p, string strVariable)
		{
			TemplateVariable oReturn = SupportedVariables.Find(delegate(TemplateVariable templateVar)
			{
				return templateVar.Key.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase);
			});
			if (oReturn != null)
			{
				if (m_ListArgs != null)
				{
					foreach (EventArgumentWriter argument in m_ListArgs)
					{
						if (argument.LocalizationKey.Equals(strVariable, StringComparison.InvariantCultureIgnoreCase))
						{
							// Non-string argument values are skipped, so the bare variable is
							// returned.
							if (argument.Value is string)
							{
								oReturn = new TemplateVariable(strVariable, argument.Value.ToString(), argument.Value.GetType());
								break;
							}
						}
					}
				}
			}
			return oReturn;
		}

    public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
    {
      base.ExportObjectDataXML(writer, context);
      // Written under "CompareString", the same name that ImportObjectDataXML reads, so both must
      // change together.
      writer.WriteValue("CompareString", CompareString);
	}

    public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
    {
      base.ImportObjectDataXML(node, context);
      // Assigned through the property, so the value lands in the DAO.
      this.CompareString = node.ReadValue<string>("CompareString");
    }
  #endregion

	}
}
