/*
 * Concrete reader subclass that forwards its chain id unchanged to RecorderRuleReaderDAOSQL.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class RecorderRuleReaderDAOMySQL : RecorderRuleReaderDAOSQL
	{
        public RecorderRuleReaderDAOMySQL(int iChainId) : base(iChainId)
		{
		}
	}
}
