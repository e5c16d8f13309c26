/*
 * An MSSQL-named reader that adds nothing to EventExpressionEvaluatorReaderDAOSQL.
 */
namespace WelmeRel.Online.Event.DAO
{
	/// <summary>
	/// Reader
	/// </summary>
	public class EventExpressionEvaluatorReaderMSSQL : EventExpressionEvaluatorReaderDAOSQL
	{
		public EventExpressionEvaluatorReaderMSSQL()
		{
		}
	}
}
