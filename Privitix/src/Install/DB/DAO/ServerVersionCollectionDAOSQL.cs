/*
 * Keeps the list of server versions in the "server_version" table. LoadAll fills the rows into the
 * DataSet, AddVersion appends a row after loading if needed, and Versions reads the rows back as
 * ServerVersion values. m_bIsLoaded makes AddVersion load the table only on its first use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.Install.DB;
using Privitix.DAO;

namespace Privitix.Install.DB.DAO
{

   public abstract class ServerVersionCollectionDAOSQL : DAOList
   {
      private const string m_strTableName = "server_version";
      private bool m_bIsLoaded = false;

      public ServerVersionCollectionDAOSQL() : base(m_strTableName)
      {
      }

      public virtual void LoadAll()
      {
         string strSql = "SELECT * FROM " + m_strTableName;
         Fill(strSql, m_strTableName);
         m_bIsLoaded = true;
      }

      /// <summary>
      /// The duplicate check compares version strings exactly, so "3.0" and "3.0.0" count as
      /// different versions. The install time is stored as UTC, and ToUniversalTime treats a
      /// DateTime of unspecified kind as local. Here the row is only added to the DataSet.
      /// </summary>
      public void AddVersion(ServerVersion version)
      {
         if (m_bIsLoaded == false)
         {
            LoadAll();
         }

         foreach (DataRow dr in DataSet.Tables[m_strTableName].Rows)
         {
            if (GetString("version", dr) == version.Version)
            {
               throw new InvalidOperationException(string.Format("Version = {0} already in database", version));
            }
         }

         DataRow row = DataSet.Tables[m_strTableName].NewRow();

         SetString(row, "version", version.Version);
         SetUtcDateTime(row, "installed", version.Installed.ToUniversalTime());
         DataSet.Tables[m_strTableName].Rows.Add(row);
      }

      /// <summary>
      /// Rows are read lazily on enumeration from what is already in the DataSet, so stored
      /// versions appear only after LoadAll or AddVersion.
      /// </summary>
      public virtual IEnumerable<ServerVersion> Versions
      {
         get
         {
            foreach (DataRow dr in DataSet.Tables[m_strTableName].Rows)
            {
               var item = new ServerVersion(GetString("version", dr), GetUtcDateTime("installed", dr));
               yield return item;
            }
         }
      }

      protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
      {

      }

      protected override Type GetItemType()
      {
         throw new Exception("The method or operation is not implemented.");
      }
   }

}
