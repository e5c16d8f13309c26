/*
 * Base for controls that edit a fixed set of a user's attributes. AttributeSource loads the user's
 * stored attributes once and keeps those the AttributeTemplate contains. It then appends each
 * template entry still missing, so defaults stand in for unstored values, and assigning null
 * forces a reload. UserID lives in view state.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
   public abstract class UserAttributeControlBase : UserControlBase
   {
      private List<AttributeBase> m_listAttributeSource = null;

      public abstract List<AttributeBase> AttributeTemplate
      {
         get;
      }

      public List<AttributeBase> AttributeSource
      {
         get
         {
            if (m_listAttributeSource == null)
            {
               m_listAttributeSource = new List<AttributeBase>();
               UserAttributeReader reader = new UserAttributeReader();
               foreach (AttributeBase attribute in reader.GetAttributesByUser(UserID))
               {
                  // Matching depends on AttributeBase equality, and the template getter runs once
                  // per stored attribute.
                  if (AttributeTemplate.Contains(attribute))
                  {
                     m_listAttributeSource.Add(attribute);
                  }
               }
               foreach (AttributeBase templateAttribute in AttributeTemplate)
               {
                  if (!m_listAttributeSource.Contains(templateAttribute))
                  {
                     m_listAttributeSource.Add(templateAttribute);
                  }
               }
            }
            return m_listAttributeSource;
         }
         set
         {
            m_listAttributeSource = value;
         }
      }

      protected int UserID
      {
         get
         {
            int id = 0;
            // The key is prefixed with UniqueID so several instances on one page keep separate
            // ids; 0 is returned before any id is set.
            if (ViewState[UniqueID + "UserID"] != null)
            {
               id = (int)ViewState[UniqueID + "UserID"];
            }
            return id;
         }
         set
         {
            ViewState[UniqueID + "UserID"] = value;
         }
      }
   }
}
