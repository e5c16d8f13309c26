/*
 * MySQL variant of the event duration condition DAO, with nothing added.
 */
namespace WelmeRel.Online.Event.DAO
{
	public class EventDurationEvaluatorConditionDAOMySQL : EventDurationEvaluatorConditionDAOSQL
	{
		public EventDurationEvaluatorConditionDAOMySQL() : base() 
		{
		}
		}
}
