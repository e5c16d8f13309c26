/*
 * Carries a serializable summary of one event rule: its ID, name, description and a UI-support
 * flag. GetRuleList fills it from each rule of an application.
 */
using Privitix.DAO;

// Our modules
using Privitix.Serialization;

namespace WelmeRel.Online.Services.Event.ViewBags
{
  /// <summary>
  /// Summary description for EventRuleBag
  /// </summary>
  [Serialize]
  public class EventRuleBag : Privitix.Web.ViewBag
  {
    public EventRuleBag()
    {
      //! Needed for serialization to work.
    }

    public EventRuleBag(int iID, string strName, string strDescription, bool bSupportUI)
    {
      ID = iID;
      Name = strName;
      Description = strDescription;
      SupportUI = bSupportUI;
    }

    [Serialize("id")]
    public int ID
    {
      get;
      set;
    }

    [Serialize]
    public string Name
    {
      get;
      set;
    }

    [Serialize]
    public string Description
    {
      get;
      set;
    }

    /// <summary>
    /// Filled in GetRuleList from the rule's ShouldRunLive(-1) result.
    /// </summary>
    [Serialize]
    public bool SupportUI
    {
      get;
      set;
    }
  }
}
