/*
 * Reads the license table as a list. LoadAll fills it with every row, and the indexer wraps one
 * row at a time in a new ServerLicenseDAOSQL item. The indexer is read-only, and the MSSQL and
 * MySQL subclasses differ only in the item type that GetItemType reports.
 */
using System;

using Privitix.DAO;

namespace Privitix.License.DAO
{
	public abstract class LicenseCollectionDAOSQL : DAOList
	{
		///<summary> Logger for class LicenseCollectionDAOSQL. </summary> 
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

		private const string m_strBaseTableName = "license";

		protected LicenseCollectionDAOSQL() : base(m_strBaseTableName)
		{
		}

		public override object this[int index]
		{
			get
			{
				ServerLicenseDAOSQL item = null;

				try
				{
					item = new ServerLicenseDAOSQL(BaseTable.Rows[index]);
				}
				catch (IndexOutOfRangeException)
				{
					// An index past the loaded rows is rethrown as ArgumentOutOfRangeException;
					// for example, index 3 when three rows were filled.
					throw new ArgumentOutOfRangeException();
				}
				return item;
			}
			set
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}
    
    /// <summary>
    /// Load all known licenses from the database
    /// </summary>
    public virtual void LoadAll()
    {
      // Every column of every row is loaded into the base table under the table name, so later
      // indexer reads see all licenses.
      Fill("SELECT * FROM " + m_strBaseTableName, m_strBaseTableName);
    }

	}

	public class LicenseCollectionDAOMSSQL : LicenseCollectionDAOSQL
	{
		public LicenseCollectionDAOMSSQL() {}

		protected override Type GetItemType()
		{
			return typeof(ServerLicenseDAOMSSQL);
		}
	}

  public class LicenseCollectionDAOMySQL : LicenseCollectionDAOSQL
  {
    public LicenseCollectionDAOMySQL() { }

    protected override Type GetItemType()
    {
      return typeof(ServerLicenseDAOMySQL);
    }
  }
}
