/*
 * Holds a profile's ID and name for serialization; unlike the other bags here it does not derive
 * from ViewBag.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{
  [Serialize()]
  public class ProfileBag
  {
    int m_iId;
    string m_strName;

    [Serialize("id")]
    public int Id
    {
      get { return m_iId; }
      set { m_iId = value; }
    }

    [Serialize()]
    public string Name
    {
      get { return m_strName; }
      set { m_strName = value; }
    }
  }
}
