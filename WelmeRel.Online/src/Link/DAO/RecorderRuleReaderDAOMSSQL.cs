/*
 * Concrete reader subclass that passes the chain id straight through to RecorderRuleReaderDAOSQL.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class RecorderRuleReaderDAOMSSQL : RecorderRuleReaderDAOSQL
	{
        public RecorderRuleReaderDAOMSSQL(int iChainId) : base(iChainId)
		{
		}
	}
}
