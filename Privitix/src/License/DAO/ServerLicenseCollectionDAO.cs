/*
 * Maps one row of the license table to typed properties over the DAOItem column accessors. An item
 * is filled either by numeric ID or by license GUID through a query. It can also be built from an
 * existing DataRow, which is copied into the item's own table.
 */
using System;

using Privitix.DAO;

namespace Privitix.License.DAO
{
	public class ServerLicenseDAOSQL : DAOItem
	{
		///<summary> Logger for class ServerLicenseDAOSQL. </summary> 
    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		private const string m_strUserTableName = "license";

		protected ServerLicenseDAOSQL() : base(m_strUserTableName)
		{
		}

    public ServerLicenseDAOSQL(System.Data.DataRow dataRow)
      :
      base(m_strUserTableName)
    {
      // ImportRow copies the row, so edits made through this item do not change the table it came
      // from.
      DataSet.Tables[(BaseTableName)].ImportRow(dataRow);
    }
    
    public override void LoadByID(int iID)
		{
			Fill("SELECT * FROM license WHERE id = " + iID);
		}

    public virtual bool LoadByLicenseID(System.Guid licenseGuid)
    {
      // The Guid is written in its default hyphenated 36-character form. The result reports
      // whether any row matched.
      Fill("SELECT * FROM license WHERE license_id = '" + licenseGuid + "'");

      bool res = BaseTable.Rows.Count > 0;

      return res;
    }

		public virtual string Email
		{
			get { return GetString ("email"); }
			set { SetString ("email", value); }
		}

    public virtual string CustomerID
    {
      get { return GetString("customer_id"); }
      set { SetString("customer_id", value.ToString()); }
    }

    public virtual System.Guid LicenseID
    {
			// new Guid throws FormatException when the stored text is not a valid GUID.
			get { return new System.Guid (GetString ("license_id")); }
      set { SetString("license_id", value.ToString()); }
    }

    public virtual string Description
    {
			get { return GetString ("description"); }
			set { SetString ("description", value); }
    }

    public virtual string Signature
    {
			get { return GetString("signature"); }
			set { SetString("signature", value); }
    }

    public virtual int LicensedUsers
    {
      get { return GetInteger("licensed_users"); }
      set { SetInteger("licensed_users", value); }
    }
	}

	public class ServerLicenseDAOMSSQL : ServerLicenseDAOSQL
	{
		public ServerLicenseDAOMSSQL() {}
	}

  public class ServerLicenseDAOMySQL : ServerLicenseDAOSQL
  {
    public ServerLicenseDAOMySQL() { }
  }
}
