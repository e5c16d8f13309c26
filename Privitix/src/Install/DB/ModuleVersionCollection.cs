/*
 * Holds ModuleVersion entries in an ArrayList, loaded from the version table through the module
 * DAO the factory supplies for the current database type. LoadAllVersion replaces the list with
 * every stored row, LoadLatestUniqueVersions narrows it to one entry per module name, and
 * ToDataSet turns the current list into a three-column table. The remaining members pass straight
 * through to the list.
 */
using System;
using System.Data;
using Privitix.Install.DB.DAO;
using System.Collections;

namespace Privitix.Install.DB
{
   public class ModuleVersionCollection : ICollection
   {

      private ModuleDAOSQL m_DBModuleDAO;
      private ArrayList m_list;

      private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// The factory is resolved here, so the database type must already be known. If GetDAOFactory
      /// returns null, the GetModuleDAO call throws NullReferenceException.
      /// </summary>
      public ModuleVersionCollection()
      {
         InstallDBDAOFactory daoFactory = InstallDBDAOFactory.GetDAOFactory();
         m_DBModuleDAO = daoFactory.GetModuleDAO();
         m_list = new ArrayList();
      }

      public void LoadAllVersion()
      {
         m_list = new ArrayList(m_DBModuleDAO.GetModuleVersions());
      }

      /// <summary>
      /// Sorts descending with ModuleVersionComparer and keeps the first entry seen for each name.
      /// For example, if the sort yields A 2.0, A 1.0, B 1.5, the result is A 2.0 and B 1.5; which
      /// entry comes first depends on ModuleVersion.CompareTo. Names are matched exactly and
      /// case-sensitively.
      /// </summary>
      public void LoadLatestUniqueVersions()
      {
         LoadAllVersion();
         m_list.Sort(new ModuleVersionComparer(ModuleVersionComparer.SortDirection.Desc));
         ArrayList returnList = new ArrayList();
         ArrayList moduleList = new ArrayList();
         foreach (ModuleVersion ver in m_list)
         {
            if (!moduleList.Contains(ver.ModuleName))
            {
               returnList.Add(ver);
               moduleList.Add(ver.ModuleName);
            }
         }
         m_list = returnList;
      }

      public DataSet ToDataSet()
      {
         DataSet ds = new DataSet();
         DataTable dt = new DataTable();
         // Column 1
         DataColumn moduleColumn = new DataColumn();
         moduleColumn.ColumnName = "Module Name";
         // Column 2
         DataColumn versionColumn = new DataColumn();
         versionColumn.ColumnName = "Version";
         // Column 3
         DataColumn descriptionColumn = new DataColumn();
         descriptionColumn.ColumnName = "Description";

         // No DataType is set on the columns, so each defaults to string, matching the string
         // array placed in every row. ItemArray fills the columns in the order they are added
         // here.
         dt.Columns.Add(moduleColumn);
         dt.Columns.Add(versionColumn);
         dt.Columns.Add(descriptionColumn);

         ds.Tables.Add(dt);

         foreach (ModuleVersion version in m_list)
         {
            DataRow row = ds.Tables[0].NewRow();
            row.ItemArray = new String[] { version.ModuleName, version.Version.ToString(), version.Description };
            ds.Tables[0].Rows.Add(row);
         }

         return ds;
      }

      #region Implementation of ICollection

      /// <summary>
      /// Add and Insert accept any object, but ToDataSet casts every entry to ModuleVersion, so
      /// anything else stored here makes it throw.
      /// </summary>
      public int Add(object obj)
      {
         return m_list.Add(obj);
      }

      public void CopyTo(Array array, int index)
      {
         m_list.CopyTo(array, index);
      }

      public bool Contains(object item)
      {
         return m_list.Contains(item);
      }

      public int Count
      {
         get
         {
            return m_list.Count;
         }
      }

      public object SyncRoot
      {
         get
         {
            return m_list.SyncRoot;
         }
      }

      public bool IsSynchronized
      {
         get
         {
            return m_list.IsSynchronized;
         }
      }

      public System.Collections.IEnumerator GetEnumerator()
      {
         return m_list.GetEnumerator();
      }

      public int IndexOf(object item)
      {
         return m_list.IndexOf(item);
      }

      public void Insert(int index, object value)
      {
         m_list.Insert(index, value);
      }

      public void Remove(object obj)
      {
         m_list.Remove(obj);
      }

      public void RemoveAt(int index)
      {
         m_list.RemoveAt(index);
      }

      public object this[int index]
      {
         get
         {
            return m_list[index];
         }
      }
      #endregion
   }
}
