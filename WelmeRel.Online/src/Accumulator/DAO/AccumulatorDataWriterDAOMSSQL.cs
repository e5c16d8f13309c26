/*
 * Supplies SQL Server's TOP(n) clause, so the shared writer's batch deletes remove at most n rows.
 */
namespace WelmeRel.Online.Accumulator.DAO
{
	public class AccumulatorDataWriterDAOMSSQL : AccumulatorDataWriterDAOSQL
	{
        public AccumulatorDataWriterDAOMSSQL(int iAccumulatorID, int iUserID)
            : base(iAccumulatorID, iUserID) { }

		protected override string Top(int iCount)
		{
			return string.Format("TOP({0})",iCount);
		}
	}
}
