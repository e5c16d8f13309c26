/*
 * MSSQL variant of the event duration condition DAO, with nothing added.
 */
namespace WelmeRel.Online.Event.DAO
{
	public class EventDurationEvaluatorConditionDAOMSSQL : EventDurationEvaluatorConditionDAOSQL
	{
		public EventDurationEvaluatorConditionDAOMSSQL() : base() 
		{
		}
		}
}
