/*
 * Maps one row of the cleanup_provider table, exposing its type, application and period columns.
 * The row is loaded either by its own ID or by the pair of type and application.
 */
using System;
using Privitix.DAO;

namespace WelmeRel.Cleanup.Providers.DAO
{
  public class CleanupProviderDAO : DAOItem
  {
    private static readonly String TABLE_NAME = "cleanup_provider";
    #region Construction
    public CleanupProviderDAO()
      : base( TABLE_NAME )
    {
    }
    #endregion

    #region Properties
    public int TypeID
    {
      get { return GetInteger( TABLE_NAME, "type_id" ); }
      set { SetInteger( TABLE_NAME, "type_id", value ); }
    }

    public int ApplicationID
    {
      get { return GetInteger( TABLE_NAME, "application_id" ); }
      set { SetInteger( TABLE_NAME, "application_id", value ); }
    }

    public string Period
    {
      get { return GetString( TABLE_NAME, "period" ); }
      set { SetString( TABLE_NAME, "period", value ); }
    }
    #endregion

    #region DAOBase Members
    public override string BOType
    {
      get { return string.Empty; }
      // BOType is always empty, and assignments to it are discarded.
      set {}
    }
    #endregion

    #region DAOItem Members
    public override void LoadByID( int iID )
    {
      Fill( "SELECT * FROM " + TABLE_NAME + " WHERE cleanup_provider_id = " + iID, TABLE_NAME );
    }

    public void Load( int iTypeID, int iApplicationID )
    {
      Fill( "SELECT * FROM " + TABLE_NAME + " WHERE type_id = " + iTypeID + " AND application_id = " + iApplicationID, TABLE_NAME );
      // When no row matches, the key values are still set, so the item carries its type and
      // application even though nothing was loaded.
      if( IsBaseEmpty )
      {
        TypeID        = iTypeID;
        ApplicationID = iApplicationID;
      }
    }
    #endregion
  }
}
