/*
 * Orders ModuleVersion objects for ArrayList.Sort, ascending or descending by
 * ModuleVersion.CompareTo.
 */
using System;
using System.Collections;


namespace Privitix.Install.DB
{

   public class ModuleVersionComparer : IComparer
   {
      private SortDirection m_direction = SortDirection.Asc;
      public SortDirection SortOrder
      {
         get
         {
            return m_direction;
         }
         set
         {
            m_direction = value;
         }
      }

      /// <summary>
      /// Represents sort direction options.
      /// </summary>
      public enum SortDirection
      {
         Asc = 0,
         Desc = 1
      }

      public ModuleVersionComparer(SortDirection sortOrder)
      {
         m_direction = sortOrder;
      }
      #region IComparer Members

      /// <summary>
      /// Anything that is not a ModuleVersion, null included, is treated as null: such values come
      /// first when ascending and last when descending. Any direction value other than 0 (Asc)
      /// sorts descending, because the operands are swapped.
      /// </summary>
      public int Compare(object X, object Y)
      {
         var versionX = X as ModuleVersion;
         var versionY = Y as ModuleVersion;

         if (versionX is null && versionY is null)
         {
            //both are equal
            return 0;
         }
         else if (versionX is null && versionY is object)
         {
            return m_direction == SortDirection.Asc ? -1 : 1;
         }
         else if (versionX is object && versionY is null)
         {
            return m_direction == SortDirection.Asc ? 1 : -1;
         }
         else
         {
            return (int)m_direction == 0 ? versionX.CompareTo(versionY) : versionY.CompareTo(versionX);
         }
      }
      #endregion
   }

} // namespace
