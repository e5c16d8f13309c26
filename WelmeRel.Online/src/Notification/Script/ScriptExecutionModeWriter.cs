/*
 * Converts a set of ScriptExecutionMode values to and from int forms: a bit mask or an int array.
 * Either public constructor fills the list. GetExecutionModesCombined ORs the list back into a
 * mask, GetExecutionModes returns each value as an int, and Contains tests membership.
 * GetAllExecutionModes pairs every enum value with its Description text, and the hash code is the
 * combined mask.
 */
using System;
using System.Collections.Generic;

using Privitix.Text;
using Privitix.Validation;

using System.ComponentModel;

namespace WelmeRel.Online.Notification.Script
{
    public class ScriptExecutionModeWriter
    {
      List<ScriptExecutionMode> m_lstExecutionModes = null;
      
      private ScriptExecutionModeWriter()
      {
      }

      public ScriptExecutionModeWriter(int iExecutionModes)
      {
         m_lstExecutionModes = new List<ScriptExecutionMode>();
         foreach (ScriptExecutionMode sem in Enum.GetValues(typeof(ScriptExecutionMode)))
         {
            // A member is kept when any of its bits is set in the mask. For example, a mask of 5
            // keeps members valued 1 or 4 but not one valued 2. A member valued 0 is never kept.
            if (((int)sem & iExecutionModes) > 0)
            {
               m_lstExecutionModes.Add(sem);
            }
         }
      }

      public ScriptExecutionModeWriter(int[] arrExecutionModes)
      {
         m_lstExecutionModes = new List<ScriptExecutionMode>();

         foreach (int i in arrExecutionModes)
         {
            // Enum.IsDefined needs an exact member value, so an OR of several members is dropped
            // unless it is itself a member. A repeated value is added once per occurrence.
            if (Enum.IsDefined(typeof(ScriptExecutionMode), i))
            {
               m_lstExecutionModes.Add((ScriptExecutionMode)i);
            }
         }
      }

      public int GetExecutionModesCombined()
      {
         int iExecutionModeCombined = 0;
         // The list is null only after the private constructor; in that case the mask is 0.
         if (m_lstExecutionModes != null)
         {
            foreach (ScriptExecutionMode sem in m_lstExecutionModes)
            {
               iExecutionModeCombined |= (int)sem;
            }
         }
         return iExecutionModeCombined;
      }

      public int[] GetExecutionModes()
      {
         return this.m_lstExecutionModes.ConvertAll<int>(sem => (int)sem).ToArray();
      }

      public bool Contains(ScriptExecutionMode sem)
      {
         return m_lstExecutionModes.Contains(sem);
      }

      public static List<KeyValuePair<int, string>> GetAllExecutionModes()
      {
         List<KeyValuePair<int, string>> lstAllExecutionModes = new List<KeyValuePair<int, string>>();
         foreach (ScriptExecutionMode sem in System.Enum.GetValues(typeof(ScriptExecutionMode)))
         {
            System.Reflection.MemberInfo[] mi = typeof(ScriptExecutionMode).GetMember(sem.ToString());

            // Each member needs a DescriptionAttribute; without one, attrs is empty and attrs[0]
            // throws.
            object[] attrs = mi[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
            string sValue = ((DescriptionAttribute)attrs[0]).Description;
            lstAllExecutionModes.Add(new KeyValuePair<int, string>((int)sem, sValue));
         }
         return lstAllExecutionModes;
      }

      #region Object Members
      /// <summary>
      /// Two writers that hold the same modes, in any order, get the same hash.
      /// </summary>
      public override int GetHashCode()
      {
         return GetExecutionModesCombined();
      }
      #endregion
    }
}
