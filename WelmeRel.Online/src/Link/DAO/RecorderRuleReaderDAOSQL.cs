/*
 * Fixes the rule reader to the recorder_rule table. The chain id given by subclasses goes to
 * RuleReaderDAOSQL together with that table name.
 */
namespace WelmeRel.Online.Message.DAO
{
	using Privitix.Reflection.DAO;
	using System.Data.Common;
	using Privitix.Reflection;
    using Privitix.Message;
	using System.Xml.Serialization;

	public abstract class RecorderRuleReaderDAOSQL : RuleReaderDAOSQL
	{
		const string MSG_RULE_TABLE_NAME = "recorder_rule";

        public RecorderRuleReaderDAOSQL(int iChainId) : base(iChainId, MSG_RULE_TABLE_NAME)
		{
		}
	}
}
