/*
 * Holds a role's ID, name and description as a serializable view bag.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class RoleBag : Privitix.Web.ViewBag
  {
    int m_iId;
    string m_strName;
    string m_strDescription;
    
		/// <summary>
		/// Leaves the ID at zero and both strings null.
		/// </summary>
		public RoleBag()
    {

    }

    [Serialize("id")]
    public int ID
    {
      get { return m_iId; }
      set { m_iId = value; }
    }

    /// <summary>
    /// Name alone carries the client validation Required attribute alongside Serialize.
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
  }
}
