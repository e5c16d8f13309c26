/*
 * Holds one server license in memory and converts it to and from an XML document rooted at
 * WelmeRel.License. FromXml walks the root's child elements and sets the matching property for
 * each known name. ToXml writes all seven fields, including the inherited PublicKey, in a fixed
 * order. PropertyString joins the licensed values into one string for the base class.
 */
using System;
using System.Xml;

namespace Privitix.License
{

  public class ServerLicenseNoDB : License
  {
		///<summary> Logger for class ServerLicenseNoDB. </summary> 
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger ();

    private System.Guid m_gdLicenseID;
    private string m_gfCustomerID;
    private string m_strDescr;
    private string m_strEmail;
    private int m_iLicensedUsers;
    /// <summary>
    /// Starts null, so ToXml fails until a signature is assigned.
    /// </summary>
    private string m_strSign = null;

    public ServerLicenseNoDB()
    {
    }

    public override string Signature
    {
      get { return m_strSign; }
      set { m_strSign = value; }
    }
    /// <summary>
    /// LicenseID
    /// </summary>
    public virtual System.Guid LicenseID
    {
      get { return m_gdLicenseID; }
      set { m_gdLicenseID = value; }
    }
    /// <summary>
    /// CustomerID
    /// </summary>
    public virtual string CustomerID
    {
      get { return m_gfCustomerID; }
      set { m_gfCustomerID = value; }
    }
    /// <summary>
    /// Description
    /// </summary>
    public virtual string Description
    {
      get { return m_strDescr; }
      set { m_strDescr = value; }
    }
    /// <summary>
    /// Email
    /// </summary>
    public virtual string Email
    {
      get { return m_strEmail; }
      set { m_strEmail = value; }
    }
    /// <summary>
    /// LicensedUsers
    /// </summary>
    public virtual int LicensedUsers
    {
      get { return m_iLicensedUsers; }
      set { m_iLicensedUsers = value; }
    }

    protected override string PropertyString
    {
      get
      {
        // Values are joined with no separators in this order. For example, CustomerID C1, a
        // LicenseID, Description Pro and LicensedUsers 5 give C1, then the GUID text, then Pro5,
        // then Email. A null CustomerID throws here.
        return CustomerID.ToString() +
          LicenseID.ToString() +
          Description + LicensedUsers.ToString() +
          Email;
      }
    }

    public override void FromXml(string xml)
    {
      XmlDataDocument doc = new XmlDataDocument();
      // A null resolver keeps LoadXml from fetching external DTDs or entities that the text refers
      // to.
      doc.XmlResolver = null;
      doc.LoadXml(xml);

      // Input with no nodes at all is logged and rejected before any property changes.
      if (doc.ChildNodes.Count == 0)
      {
				ArgumentException ex = new ArgumentException("Invalid xml. No WelmeRel.License node");
				m_nlog.ErrorException (ex.Message, ex);
        throw ex;
      }


      // Each top-level node is cast to XmlElement, so an XML declaration or comment at top level
      // throws InvalidCastException.
      foreach (XmlElement element_root in doc.ChildNodes)
      {
        if (element_root.Name == "WelmeRel.License")
        {

          // Unknown child names are ignored, a repeated name overwrites the earlier value, and a
          // missing name leaves the property unchanged.
          foreach (XmlElement element in element_root)
          {
            if (element.Name == "Key")
            {
              PublicKey = element.InnerText;
            }

            if (element.Name == "LicenseID")
            {
              // Invalid GUID text throws FormatException directly, unlike LicensedUsers below.
              LicenseID = new System.Guid(element.InnerText);
            }

            if (element.Name == "CustomerID")
            {
              CustomerID = element.InnerText;
            }

            if (element.Name == "Description")
            {
              Description = element.InnerText;
            }

            if (element.Name == "Email")
            {
              Email = element.InnerText;
            }

            if (element.Name == "LicensedUsers")
            {
              // Any parse failure, such as the text 12a or a value over Int32.MaxValue, becomes a
              // ParseErrorException.
              try { LicensedUsers = Int32.Parse(element.InnerText); }
              catch (Exception)
              {
                throw new ParseErrorException("Unable to parse LicensedUsrers.");
              }
            }

            if (element.Name == "Signature")
            {
              Signature = element.InnerText;
            }
          }
        }
      }
    }

    public override string ToXml()
    {
      // Elements use the same names FromXml reads, so the output can be loaded back.
      XmlDataDocument doc = new XmlDataDocument();
      XmlElement element_root = doc.CreateElement("WelmeRel.License");
      doc.AppendChild(element_root);

      XmlElement element = doc.CreateElement("Key");
      element_root.AppendChild(element);

			XmlText text = doc.CreateTextNode(PublicKey);
      element.AppendChild(text);

      element = doc.CreateElement("LicenseID");
      element_root.AppendChild(element);

			text = doc.CreateTextNode(LicenseID.ToString());
      element.AppendChild(text);

      element = doc.CreateElement("CustomerID");
      element_root.AppendChild(element);

      // CustomerID and Signature must be non-null here and below, since ToString is called on
      // them.
      text = doc.CreateTextNode(CustomerID.ToString());
      element.AppendChild(text);


      element = doc.CreateElement("Description");
      element_root.AppendChild(element);

      text = doc.CreateTextNode(Description);
      element.AppendChild(text);

      element = doc.CreateElement("Email");
      element_root.AppendChild(element);

      text = doc.CreateTextNode(Email);
      element.AppendChild(text);

      element = doc.CreateElement("LicensedUsers");
      element_root.AppendChild(element);

      text = doc.CreateTextNode(LicensedUsers.ToString());
      element.AppendChild(text);

      element = doc.CreateElement("Signature");
      element_root.AppendChild(element);

			text = doc.CreateTextNode(Signature.ToString());
      element.AppendChild(text);

      // No XML declaration is added, so OuterXml starts directly with the root element.
      string res = doc.OuterXml;
      return res;
    }

  }
}
