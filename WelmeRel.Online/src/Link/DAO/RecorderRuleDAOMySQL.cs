/*
 * Concrete RecorderRuleDAOSQL subclass with an empty constructor; the base class does all the
 * table setup.
 */
namespace WelmeRel.Online.Message.DAO
{
	public class RecorderRuleDAOMySQL : RecorderRuleDAOSQL
	{
		public RecorderRuleDAOMySQL()
		{
		}
	}
}
