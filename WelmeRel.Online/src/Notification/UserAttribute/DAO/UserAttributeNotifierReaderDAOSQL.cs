/*
 * Reads the distinct column definitions (header, type and key) of the user attribute notifiers in
 * one application. A query method stores its SQL in m_strSQL, which GetSqlCommand returns to the
 * base reader, and each result row is turned into a UserAttributeColumn lazily as it is
 * enumerated. HasColumnHeader checks one header against those columns.
 */
using Privitix.DAO;
using System;
using System.Collections.Generic;
using System.Data;

namespace WelmeRel.Online.Notification.UserAttribute.DAO
{
  public class UserAttributeNotifierReaderDAOSQL : DAOReaderBase
  {
    /// <summary>
    /// Holds the SQL of the most recent query call; GetSqlCommand returns it.
    /// </summary>
    private string m_strSQL;

    public IEnumerable<UserAttributeColumn> GetColumnsByApplication(int iApplicationID)
    {
      // DISTINCT merges notifiers that share the same header, type and key into one column, and
      // results are sorted by key.
      this.m_strSQL = "SELECT DISTINCT uan.header, uan.type, uan.attribute_key FROM user_attribute_notifier uan WHERE uan.application_id = " + iApplicationID + " ORDER BY uan.attribute_key ASC";
      return this.ExecuteReader();
    }

    public bool HasColumnHeader(string strColumnHeader, int iApplicationID)
    {
      // Trailing spaces are trimmed, null is treated as empty, and the comparison ignores case, so
      // "Speed  " matches "speed".
      string strHeader = (strColumnHeader ?? string.Empty).TrimEnd(' ');
      // Copying into a list reads the whole lazy result before the comparison loop starts.
      List<UserAttributeColumn> lstColumns = new List<UserAttributeColumn>(this.GetColumnsByApplication(iApplicationID));
      foreach (UserAttributeColumn column in lstColumns)
      {
        if (string.Equals((column.Header ?? string.Empty).TrimEnd(' '), strHeader, StringComparison.OrdinalIgnoreCase))
          return true;
      }
      return false;
    }

    protected IEnumerable<UserAttributeColumn> ExecuteReader()
    {
      foreach (IDataReader reader in this.Execute())
        yield return this.CreateUserAttributeColumnFromReader(reader);
    }

    protected UserAttributeColumn CreateUserAttributeColumnFromReader(IDataReader reader)
    {
      string strHeader = DAOReaderBase.GetString(reader, "header");
      string strType = DAOReaderBase.GetString(reader, "type");
      string strKey = DAOReaderBase.GetString(reader, "attribute_key");
      return new UserAttributeColumn(strHeader, strType, strKey);
    }

    protected override string GetSqlCommand()
    {
      return this.m_strSQL;
    }
  }
}
