/*
 * MSSQL variant of the analog expression DAO; it adds nothing to the shared SQL base.
 */
namespace WelmeRel.Online.Event.DAO
{
	public class AnalogMessageExpressionDAOMSSQL: AnalogMessageExpressionDAOSQL
	{
		public AnalogMessageExpressionDAOMSSQL() : base() 
		{
		}
		}
}
