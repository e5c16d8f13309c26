/*
 * Provides the SQL data-access class for rules stored in the application_rule table, along with
 * MSSQL and MySQL subclasses that add nothing beyond calling the base constructor. The abstract
 * class passes true to the rule base constructor, registers the table, and returns that same name
 * from TableName.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Message.DAO
{
    public class ApplicationRuleDAOMSSQL : ApplicationRuleDAOSQL
    {
        public ApplicationRuleDAOMSSQL() : base()
        {
        }
    }
    public class ApplicationRuleDAOMySQL : ApplicationRuleDAOSQL
    {
        public ApplicationRuleDAOMySQL() : base()
        {
        }
    }
    public abstract class ApplicationRuleDAOSQL : RuleDAOSQL
    {
        private readonly string m_strTableName = "application_rule";
        public ApplicationRuleDAOSQL() : base(true)
        {
            AddTable(m_strTableName);
        }
        protected override string TableName
        {
            get { return m_strTableName; }
        }
    }
}
