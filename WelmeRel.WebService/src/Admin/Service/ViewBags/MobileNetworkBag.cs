/*
 * Holds a mobile network's operator, APN, GPRS user name and password, and country, keyed by an
 * integer ID, as a serializable view bag with plain get and set properties.
 */
using Privitix.Serialization;

namespace WelmeRel.Admin.Service.ViewBags
{

  [Serialize()]
  public class MobileNetworkBag : Privitix.Web.ViewBag
  {
    int m_iID;
    string m_strOperator;
    string m_strAPN;
    string m_strGprsUsername;
    string m_strGprsPassword;
    string m_strCountry;

    /// <summary>
    /// Leaves the ID at zero and every string null.
    /// </summary>
    public MobileNetworkBag()
    {
    }

    /// <summary>
    /// ID and APN pass explicit names, id and apn, to the attribute; the other properties pass
    /// none.
    /// </summary>
    [Serialize("id")]
    public int ID
    {
      get { return m_iID; }
      set { m_iID = value; }
    }

    [Serialize()]
    public string Operator
    {
      get { return m_strOperator; }
      set { m_strOperator = value; }
    }

    [Serialize("apn")]
    public string APN
    {
      get { return m_strAPN; }
      set { m_strAPN = value; }
    }

    [Serialize()]
    public string GprsUsername
    {
      get { return m_strGprsUsername; }
      set { m_strGprsUsername = value; }
    }
    [Serialize()]
    public string GprsPassword
    {
      get { return m_strGprsPassword; }
      set { m_strGprsPassword = value; }
    }
    [Serialize()]
    public string Country
    {
      get { return m_strCountry; }
      set { m_strCountry = value; }
    }


    
  }
}
