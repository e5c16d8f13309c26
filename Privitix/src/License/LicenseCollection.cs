using System;

using Privitix.License.DAO;
using Privitix.DAO;

namespace Privitix.License
{
  /// <summary>
  /// Collection of server licenses, backed by a DAO provider.
  /// </summary>
  public class LicenseCollection : BOList
  {
		///<summary> Logger for class LicenseCollection. </summary> 
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    #region Member functions and methods

    /// <summary>
    /// The cast only holds while the DAO set in the constructor is a LicenseCollectionDAOSQL; any
    /// other DAO makes every access throw InvalidCastException.
    /// </summary>
    private LicenseCollectionDAOSQL m_licenseCollectionDAOSQL
    {
      get
      {
        return (LicenseCollectionDAOSQL)DaoBaseObject;
      }
    }
        
		/// <summary>
		/// The factory picks the concrete DAO, so this collection has no direct tie to MS SQL or
		/// MySQL.
		/// </summary>
		public LicenseCollection()
		{
      LicenseDAOFactory factory = LicenseDAOFactory.GetDAOFactory();
			SetDaoObject(factory.GetLicenseCollectionDAOSQL());

		}

    /// <summary>
    /// Load all known licenses from the database.
    /// </summary>
    public virtual void LoadAll()
    {
      m_licenseCollectionDAOSQL.LoadAll();
    }

    #endregion

    #region overridable members

    /// <summary>
    /// Items of this list are read as ServerLicense.
    /// </summary>
    protected override System.Type GetItemType()
    {
      return typeof(ServerLicense);
    }

    #endregion

  }

}
