/*
 * Selects the rules of one chain from a table chosen by the subclass, joined to their loadable
 * types, for the base reader to run.
 */
namespace WelmeRel.Online.Message.DAO
{
	using Privitix.Reflection.DAO;
	using System.Data.Common;
	using Privitix.Reflection;
    using Privitix.Message;

	public abstract class RuleReaderDAOSQL : TypeInstanceReaderDAOSQL
	{
		string m_strTableName = null;
		/// <summary>
		/// -1 is only the field default; the constructor always overwrites it.
		/// </summary>
		int m_iChainId = -1;

		public RuleReaderDAOSQL(int iChainId, string strTableName)
		{
			m_strTableName = strTableName;
			m_iChainId = iChainId;
		}

        public int ChainID
        {
            get { return m_iChainId; }
        }

		/// <summary>
		/// Only rules whose loadable type is not deleted are returned.
		/// </summary>
		protected override string GetSqlCommand()
		{
            return "SELECT * FROM loadable_type t " +
						 "JOIN " + m_strTableName + " mp ON mp.type_id = t.type_id " +
						 "WHERE mp.rule_chain_id = " + m_iChainId + " AND t.deleted = 0";
		}
	}
}
