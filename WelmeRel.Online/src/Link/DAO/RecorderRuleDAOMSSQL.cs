/*
 * Concrete RecorderRuleDAOSQL subclass with an empty constructor; all recorder_rule table setup is
 * inherited.
 */
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message.DAO
{
	public class RecorderRuleDAOMSSQL : RecorderRuleDAOSQL
	{
		public RecorderRuleDAOMSSQL()
		{
		}
	}
}
