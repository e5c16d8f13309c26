/*
 * MSSQL variant of the derivative expression DAO, with nothing added.
 */
namespace WelmeRel.Online.Event.DAO
{
	public class DerivateMessageExpressionDAOMSSQL: DerivateMessageExpressionDAOSQL
	{
		public DerivateMessageExpressionDAOMSSQL() : base() 
		{
		}
		}
}
