/*
 * MSSQL variant of the day-of-week period condition DAO, with nothing added.
 */
namespace WelmeRel.Online.Event.DAO
{
	public class DayOfWeekPeriodEvaluatorConditionDAOMSSQL : DayOfWeekPeriodEvaluatorConditionDAOSQL
	{
		public DayOfWeekPeriodEvaluatorConditionDAOMSSQL() : base()
		{
		}
	}
}
