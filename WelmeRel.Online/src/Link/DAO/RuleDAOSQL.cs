/*
 * Holds one rule row in a table named by the subclass; each accessor and LoadByID pass TableName,
 * so one base serves any table with rule_id, name, description, enabled, exe_order and
 * rule_chain_id columns.
 */
namespace WelmeRel.Online.Message.DAO
{
	using System.Data;
	using Privitix.DAO;
	using WelmeRel.Online.Message.DAO;
	
    using Privitix.Reflection;
    using Privitix.Reflection.DAO;

	/// <summary>
	/// Shared rule columns; subclasses supply the table through TableName.
	/// </summary>
	public abstract class RuleDAOSQL : TypeInstanceDAOSQL
	{
        /// <summary>
        /// Defaults to not pooled.
        /// </summary>
        public RuleDAOSQL() : this(false)
		{
		}

        public RuleDAOSQL(bool bPooled)
            : base(bPooled)
        {
        }

		/// <summary>
		/// ID has no setter, so SetId is the only way here to write rule_id.
		/// </summary>
		public void SetId(int iID)
		{
			SetInteger(TableName, "rule_id", iID);
		}

		public override int ID
		{
			get { return GetInteger(TableName, "rule_id"); }
		}

		public string Name
		{
			get { return GetString(TableName, "name"); }
			set { SetString(TableName, "name", value); }
		}

		public string Description
		{
			get { return GetString(TableName, "description"); }
			set { SetString(TableName, "description", value); }
		}

		public bool Enabled
		{
			get { return GetBool(TableName, "enabled"); }
			set { SetBool(TableName, "enabled", value); }
		}

		public int ExecutionOrder
		{
			get { return GetInteger(TableName, "exe_order"); }
			set { SetInteger(TableName, "exe_order", value); }
		}

        /// <summary>
        /// Links the rule to a rule_chain row; RuleReaderDAOSQL selects rules by this same column.
        /// </summary>
        public int ChainId
        {
            get { return GetInteger(TableName, "rule_chain_id"); }
            set { SetInteger(TableName, "rule_chain_id", value); }
        }

		protected abstract string TableName { get; }


		/// <summary>
		/// Unlike RuleChainDAOSQL, no exception is thrown when no row matches.
		/// </summary>
		public override void LoadByID(int iID)
		{
            // TableName is both the queried table and the target of Fill, so the subclass value
            // must name a real table.
            Fill("SELECT * FROM " + TableName + " WHERE rule_id = " + iID, TableName);
		}
	}
}
