/*
 * Holds a tag's ID, name, description and an array of user IDs as a serializable view bag.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class TagBag : Privitix.Web.ViewBag
  {
    int m_iId;
    string m_strName;
    string m_strDescription;
    /// <summary>
    /// Null until set; the property stores and returns the array reference itself.
    /// </summary>
    int[] m_arrUserIDs;

		public TagBag()
    {
    }

    [Serialize("id")]
    public int ID
    {
      get { return m_iId; }
      set { m_iId = value; }
    }

    /// <summary>
    /// Name carries the client Required validation attribute as well as Serialize.
    /// </summary>
    [Serialize(), Privitix.Validation.Client.Required()]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = value; }
    }

    [Serialize()]
    public string Description
    {
      get { return m_strDescription; }
      set { m_strDescription = value; }
    }

    [Serialize()]
    public int[] UserIDs
    {
      get { return m_arrUserIDs; }
      set { m_arrUserIDs = value; }
    }

  }
}
