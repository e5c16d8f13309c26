/*
 * Reads and writes the "version" table that records which module versions are installed, creating
 * the table through the database-specific CreateVersionTable whenever it seems missing. Fill and
 * Update each retry once after creating the table, and AddTable checks for the "version" table
 * first. IsInstalled looks up one exact name and version, GetModuleVersions turns every row into a
 * ModuleVersion, and AddModuleToDatabase stages a new row in the base table.
 */
using System;
using System.Collections;
using Privitix.DAO;
using System.Data;
using Privitix.Install.DB;

namespace Privitix.Install.DB.DAO
{

   public abstract class ModuleDAOSQL : DAOItem
   {

      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      private Random m_randomize = new Random();

      protected abstract void CreateVersionTable();

      protected ModuleDAOSQL() : base("version")
      {

      }

      /// <summary>
      /// All four version parts must match exactly. System.Version reports an unset Build or
      /// Revision as -1, so version 1.2 is queried with module_ver_build = -1 and module_ver_rev =
      /// -1. The result is true when the fill left any row.
      /// </summary>
      public bool IsInstalled(ModuleVersion modVer)
      {
         Version ver = modVer.Version;
         string strSql = " SELECT * FROM version " + "WHERE module_name = '" + DAOBase.EscapeString(modVer.ModuleName) + "' " + "AND module_ver_maj = " + ver.Major + " " + "AND module_ver_min = " + ver.Minor + " " + "AND module_ver_build = " + ver.Build + " " + "AND module_ver_rev = " + ver.Revision;
         Fill(strSql);
         return !IsBaseEmpty;
      }

      /// <summary>
      /// Any exception from the first fill is taken to mean the table is missing, so the table is
      /// created and the fill is repeated once. A failure on the second try, or inside
      /// CreateVersionTable, propagates to the caller.
      /// </summary>
      public override void Fill(string strSelect, string strTableName)
      {
         try
         {
            base.Fill(strSelect, strTableName);
         }
         catch (Exception)
         {
            // first try to create the table
            CreateVersionTable();
            // try again
            base.Fill(strSelect, strTableName);
         }
      }

      public override void Update()
      {
         try
         {
            base.Update();
         }
         catch (Exception)
         {
            // first try to create the table
            CreateVersionTable();
            // try again
            base.Update();
         }
      }

      public virtual ModuleVersion[] GetModuleVersions()
      {
         Fill("SELECT * FROM version", "version");

         ArrayList list = new ArrayList();
         foreach (DataRow dr in DataSet.Tables["version"].Rows)
         {
            var version = new Version(GetInteger("module_ver_maj", dr), GetInteger("module_ver_min", dr), GetInteger("module_ver_build", dr), GetInteger("module_ver_rev", dr));

            var modVer = new ModuleVersion();
            modVer.Version = version;
            modVer.ModuleName = GetString("module_name", dr);
            modVer.Description = GetString("module_description", dr);
            list.Add(modVer);
         }

         ModuleVersion[] arrVer = (ModuleVersion[])list.ToArray(typeof(ModuleVersion));

         return arrVer;
      }

      /// <summary>
      /// Clears the base table so that only this row is staged. Nothing here writes it to the
      /// database; that is left to a later Update by the caller.
      /// </summary>
      public virtual void AddModuleToDatabase(ModuleVersion moduleVersion)
      {
         BaseTable.Clear();

         var version = moduleVersion.Version;

         SetInteger("module_ver_maj", version.Major);
         SetInteger("module_ver_min", version.Minor);
         SetInteger("module_ver_rev", version.Revision);
         SetInteger("module_ver_build", version.Build);

         SetString("module_name", moduleVersion.ModuleName);
         SetString("module_description", moduleVersion.Description);
      }

      /// <summary>
      /// Only the "version" table gets the existence check and creation; any other name goes
      /// straight to the base.
      /// </summary>
      public override DataTable AddTable(string strTableName)
      {
         DataTable dt = null;

         if (strTableName == "version")
         {
            if (InstallDBDAOFactory.GetDAOFactory().GetTableExistenceCheckDAO().TableExists(strTableName) == false)
            {
               CreateVersionTable();
            }
         }

         dt = base.AddTable(strTableName);

         return dt;
      }

      protected virtual string GetStringFromRow(object obj)
      {
         return (obj as string);
      }

      protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
      {

      }
   }

}
