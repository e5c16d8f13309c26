/*
 * Decides whether a session may read or write settings or users by checking named application
 * privileges. SettingAuthorize picks one of three scopes from the IDs it was built with: a user's
 * settings, an application's settings, or site settings. The subclasses fix those IDs, and value
 * names in a block list are refused before any privilege is checked.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using Privitix.Directory.Security;
using Privitix.Directory.Security.DAO;
using System.Diagnostics.CodeAnalysis;

namespace Privitix.Directory.Security
{
  /// <summary>
  /// Context object used when reading or updating setting values.
  /// Stores perrmision rules used in Authorize.
  /// </summary>
  public abstract class SettingAuthorize : AuthorizeOperation
  {
    public SettingAuthorize(
      int iSettingsOwnerID, int iApplicationID, bool bRequireWrite)
      : this(iSettingsOwnerID, iApplicationID, bRequireWrite, null)
    {
    }

    public SettingAuthorize(
      int iSettingsOwnerID, int iApplicationID,
      bool bRequireWrite, string strValueName)
    {
      m_iSettingOwnerID = iSettingsOwnerID;
      m_iApplicationID = iApplicationID;
      m_bRequireWrite = bRequireWrite;
      m_strValueName = strValueName;
    }

    /// <summary>
    /// Scopes are tried in order: an owner inside the session's application, then a matching
    /// application, else the site. With -1 for both IDs, as SiteSettingAuthorize passes, only the
    /// site branch can run. UserSettingAuthorize with owner 5 outside the session's application
    /// also falls through to the site privileges.
    /// </summary>
    public override bool Authorize(Session session)
    {
      // A listed value name is refused whatever the privileges; a null or empty name skips this
      // check.
      if (!string.IsNullOrEmpty(m_strValueName) && 
        Array.IndexOf<string>(BLACK_LISTED_SITE_SETTINGS, m_strValueName) > -1)
        return false;

      bool bAllow = false;
      if (m_iSettingOwnerID > 0 && session.Application != null &&
        session.Application.IsInApplication(m_iSettingOwnerID))
      {
        if (m_bRequireWrite)
        {
          // An All privilege covers every user's settings, an Owner privilege only the caller's
          // own. For example, owner 5 with session user 7 is refused.
          if (session.CheckApplicationPrivilege("_EditUserSettingAll"))
          {
            bAllow = true;
          }
          else if (session.CheckApplicationPrivilege("_EditUserSettingOwner"))
          {
            bAllow = (m_iSettingOwnerID == session.UserID);
          }
        }
        else
        {
          if (session.CheckApplicationPrivilege("_ReadUserSettingAll"))
          {
            bAllow = true;
          }
          else if (session.CheckApplicationPrivilege("_ReadUserSettingOwner"))
          {
            bAllow = (m_iSettingOwnerID == session.UserID);
          }
        }
      }
      else if (m_iApplicationID > 0 && session.Application != null &&
        session.Application.ID == m_iApplicationID)
      {
        if (m_bRequireWrite && session.CheckApplicationPrivilege("_EditApplicationSetting"))
        {
          bAllow = true;
        }
        else if (!m_bRequireWrite && session.CheckApplicationPrivilege("_ReadApplicationSetting"))
        {
          bAllow = true;
        }
      }
      else
      {
        if (m_bRequireWrite && session.CheckApplicationPrivilege("_EditSiteSetting"))
        {
          bAllow = true;
        }
        else if (!m_bRequireWrite && session.CheckApplicationPrivilege("_ReadSiteSetting"))
        {
          bAllow = true;
        }
      }
      return bAllow;
    }

    int m_iSettingOwnerID;
    int m_iApplicationID;
    bool m_bRequireWrite;
    string m_strValueName;

    /// <summary>
    /// Value names that no caller may read or write through this check.
    /// </summary>
    static readonly string[] BLACK_LISTED_SITE_SETTINGS = new string[] { "DAO_KEY", "AES_KEY" };
  }
  /// <summary>
  /// Checks _EditUsers for writes, _ReadUsers otherwise.
  /// </summary>
  public class UserAuthorizeOperation : AuthorizeOperation
  {
    bool m_bRequiresWrite = false;
    public UserAuthorizeOperation(bool bRequiresWrite)
    {
      m_bRequiresWrite = bRequiresWrite;
    }
    public override bool Authorize(Session session)
    {
      bool bAllow = false;
      if (m_bRequiresWrite)
      {
        bAllow = session.CheckApplicationPrivilege("_EditUsers");
      }
      else
      {
        bAllow = session.CheckApplicationPrivilege("_ReadUsers");
      }
      return bAllow;
    }
  }

  public class SiteSettingAuthorize : SettingAuthorize
  {
    public SiteSettingAuthorize(bool bRequireWrite, string strValueName)
      : base(-1, -1, bRequireWrite, strValueName)
    {
    }

    /// <summary>
    /// Site settings in general, without a value name to check against the block list.
    /// </summary>
    public SiteSettingAuthorize(bool bRequireWrite)
      : base(-1, -1, bRequireWrite)
    {
    }
  }

  public class UserSettingAuthorize : SettingAuthorize
  {
    public UserSettingAuthorize(int iSettingOwnerID, bool bRequireWrite)
      : base(iSettingOwnerID, -1, bRequireWrite)
    {
    }
  }
}
