/*
 * Concrete RuleChainDAOSQL subclass whose empty constructor leaves all behaviour to the base.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class RuleChainDAOMySQL : RuleChainDAOSQL
	{
		public RuleChainDAOMySQL()
		{
		}
	}
}
