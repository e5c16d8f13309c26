/*
 * Carries a selected group to SelectedGroupChanged handlers as a Group object or just its ID, plus
 * the list index and an invites flag; -1 marks an unset ID or index.
 */
using System;
using Privitix.Directory;

namespace WelmeRel.WebControls
{
   public class GroupEventArgs : EventArgs
   {
      private Group m_GroupCreated = null;
      private int m_iGroupId = -1;
      private int m_iSelectedIndex = -1;
      private bool m_bHasInvites = false;

      public Group Group
      {
         get
         {
            return m_GroupCreated;
         }
         // Setting Group also overwrites GroupID with its ID, so the value must not be null.
         set
         {
            m_iGroupId = value.ID;
            m_GroupCreated = value;
         }
      }

      public int GroupID
      {
         get
         {
            return m_iGroupId;
         }
         set
         {
            // Once Group is set, GroupID only accepts its ID: with Group.ID 7, setting 8 throws.
            if (Group != null && Group.ID != value)
            {
               throw new InvalidOperationException("the value have to mathe the this.Group.ID");
            }
            m_iGroupId = value;
         }
      }

      public int SelectedIndex
      {
         get
         {
            return m_iSelectedIndex;
         }
         set
         {
            m_iSelectedIndex = value;
         }
      }

      public bool SelectedGroupHasInvites
      {
         get
         {
            return m_bHasInvites;
         }
         set
         {
            m_bHasInvites = value;
         }
      }
   }
}
