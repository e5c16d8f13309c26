/*
 * Binds the rule data access object to the recorder_rule table. The constructor registers that
 * table with AddTable, and TableName reports the same name.
 */
namespace WelmeRel.Online.Message.DAO
{
    using Privitix.Reflection.DAO;
	using WelmeRel.Online.Message.DAO;
	
    using Privitix.Reflection;
    using Privitix.DAO;

	public abstract class RecorderRuleDAOSQL : RuleDAOSQL
	{
		readonly string m_strTableName = "recorder_rule";

		public RecorderRuleDAOSQL() : base(true)
		{
			AddTable(m_strTableName);
		}

		/// <summary>
		/// In C#, field initializers run before the base constructor, so this already returns
		/// recorder_rule if RuleDAOSQL's constructor reads TableName.
		/// </summary>
		protected override string TableName
		{
			get { return m_strTableName; }
		}
	}
}
