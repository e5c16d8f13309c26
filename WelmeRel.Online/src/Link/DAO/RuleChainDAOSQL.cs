/*
 * Loads one rule_chain row into the item's table, by numeric ID or by escaped name, and exposes
 * its name and description columns for reading and writing.
 */
namespace WelmeRel.Online.Message.DAO
{
	using System.Data;
	using Privitix.DAO;

	public abstract class RuleChainDAOSQL : DAOItem
	{
		const string m_strTableName = "rule_chain";

		/// <summary>
		/// The literal passed to the base must match m_strTableName, which Fill and each accessor
		/// use.
		/// </summary>
		public RuleChainDAOSQL() : base("rule_chain", true)
		{
		}

		public override void LoadByID(int iID)
		{
			// The int ID is concatenated straight in, since an int renders only as digits and a
			// sign.
			this.Fill("SELECT * FROM rule_chain WHERE rule_chain_id = " + iID, m_strTableName);
			// Both loaders throw NotFoundException when no row matches.
			if (this.IsBaseEmpty)
				throw new NotFoundException("rule chain not found in database");
		}

        public virtual void LoadByName(string strName)
        {
            // Name is escaped because it is placed inside a quoted SQL string.
            this.Fill("SELECT * FROM rule_chain WHERE name = '" + DAOBase.EscapeString(strName) + "'", m_strTableName);
            if (this.IsBaseEmpty)
                throw new NotFoundException("rule chain not found in database");
        }

		public virtual string Name
		{
			get { return GetString(m_strTableName, "name"); }
			set { SetString(m_strTableName, "name", value); }
		}

		public virtual string Description
		{
			get { return GetString(m_strTableName, "description"); }
			set { SetString(m_strTableName, "description", value); }
		}
	}
}
