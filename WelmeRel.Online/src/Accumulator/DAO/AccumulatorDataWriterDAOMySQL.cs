/*
 * Supplies MySQL's LIMIT n clause, which the shared writer adds to its batch deletes to cap them
 * at n rows.
 */
namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorDataWriterDAOMySQL : AccumulatorDataWriterDAOSQL
    {
        public AccumulatorDataWriterDAOMySQL(int iAccumulatorID, int iUserID)
            : base(iAccumulatorID, iUserID) { }



        protected override string Limit(int iCount)
        {
            return string.Format("LIMIT {0}", iCount);
        }
    }
}
