/*
 * Base DAO for evaluator conditions: it registers the evaluator_condition table, loads one row by
 * its key and exposes the row's name.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Event.DAO
{
	public abstract class EvaluatorConditionDAOSQL: TypeInstanceDAOSQL
	{
		/// <summary>
		/// The parameterless constructor passes false for bPooledDAO.
		/// </summary>
		public EvaluatorConditionDAOSQL() : this(false)
		{
		}

        /// <summary>
        /// Instance field initializers run before the base constructor call, so this name is
        /// already set when the constructor below passes it to AddTable.
        /// </summary>
        protected readonly string PARENT_TABLE_NAME = "evaluator_condition";
				
		public EvaluatorConditionDAOSQL(bool bPooledDAO) : base(bPooledDAO)
		{
			AddTable(PARENT_TABLE_NAME);
		}

		/// <summary>
		/// Fills the parent table with the single row whose evaluator_condition_id equals iID.
		/// </summary>
		public override void LoadByID(int iID)
		{
			Fill("SELECT * FROM " + PARENT_TABLE_NAME + " WHERE evaluator_condition_id = " + iID);
		}
		
		public string Name
		{
			get{return GetString("name");}
			set{SetString("name", value);}
		}

		protected override bool CanUseQueryCache
		{
			get
			{
					    return true;
			}
		}
	}
}
