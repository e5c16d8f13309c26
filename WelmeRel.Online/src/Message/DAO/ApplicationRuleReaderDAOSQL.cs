/*
 * Provides readers for rules in the application_rule table. The abstract class passes a chain id
 * and that table name to the rule reader base, and the MSSQL and MySQL subclasses only forward the
 * chain id.
 */
using Privitix.DAO;

namespace WelmeRel.Online.Message.DAO
{
    public class ApplicationRuleReaderDAOMSSQL : ApplicationRuleReaderDAOSQL
    {
        public ApplicationRuleReaderDAOMSSQL(int iChainId) : base(iChainId)
        {
        }
    }
    public class ApplicationRuleReaderDAOMySQL : ApplicationRuleReaderDAOSQL
    {
        public ApplicationRuleReaderDAOMySQL(int iChainId) : base(iChainId)
        {
        }
    }
    public abstract class ApplicationRuleReaderDAOSQL : RuleReaderDAOSQL
    {
        private const string APP_RULE_TABLE_NAME = "application_rule";

        public ApplicationRuleReaderDAOSQL(int iChainId)
            : base(iChainId, APP_RULE_TABLE_NAME)
        {
        }
    }
}
