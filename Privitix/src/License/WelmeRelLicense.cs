/*
 * Holds the common data of a signed license (ID, customer, description, email and signature) and
 * converts it to and from XML and database rows. Subclasses supply the root element name and
 * extend FromXml, CreateXmlContent, FromDataReader and ToDataRow, calling these base versions
 * first. The issue date is not stored on its own: it is parsed from the description text on first
 * use and cached until Description is set again.
 */
using System;
using System.Data;
using System.Xml;
using NLog;

namespace Privitix.License
{
    public abstract class WelmeRelLicense : License
    {
        #region Class members
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private Guid m_gdLicenseID;
        private string m_gfCustomerID;
        private string m_strDescr;
        private string m_strEmail;
        #endregion


        #region Constructors
        public WelmeRelLicense()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// The root element name; both ToXml and FromXml use it, and LicenseFactory uses it to pick
        /// the subclass.
        /// </summary>
        public abstract string XmlRootNodeName
        {
            get;
        }

        /// <summary>
        /// Satisfies License.Signature by keeping the value in m_strSign, which Sign writes and
        /// IsValid reads.
        /// </summary>
        public override string Signature
        {
            get { return m_strSign; }
            set { m_strSign = value; }
        }

        public virtual Guid LicenseID
        {
            get { return m_gdLicenseID; }
            set { m_gdLicenseID = value; }
        }

        public virtual string CustomerID
        {
            get { return m_gfCustomerID; }
            set { m_gfCustomerID = value; }
        }

        public virtual string Description
        {
            get { return m_strDescr; }
            set
            {
                //Must invalidate the Cached date
                m_dtIssueDate = null;
                m_strDescr = value;
            }
        }

        public virtual string Email
        {
            get { return m_strEmail; }
            set { m_strEmail = value; }
        }

		private DateTime? m_dtIssueDate = null;
		/// <summary>
		/// A description without a parseable "Date of purchase: " entry makes this getter throw on
		/// every read, because nothing is cached when parsing fails.
		/// </summary>
		public DateTime IssueDate
		{
			get
			{
				if (!m_dtIssueDate.HasValue)
				{
					m_dtIssueDate = this.m_ExtractIssueDate(this.Description);
				}
				return m_dtIssueDate.Value.Date;
			}
		}
		#endregion

		#region Public methods
		public override void FromXml(string xml)
		{
			XmlDataDocument xmlDoc = new XmlDataDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(xml);
			if (xmlDoc.ChildNodes.Count == 0)
			{
				ArgumentException ex = new ArgumentException("Invalid xml");
				m_nlog.ErrorException(ex.Message, ex);
				throw ex;
			}

			// Only children of the element named XmlRootNodeName are read, so XML for another
			// license type sets nothing. Unknown child elements are ignored, and missing ones
			// leave fields unchanged.
			foreach (XmlElement xmlElt in xmlDoc.ChildNodes)
			{
				if (xmlElt.Name == XmlRootNodeName)
				{
					foreach (XmlElement elt in xmlElt)
					{
						if (elt.Name == "LicenseID")
						{
							// new Guid throws FormatException on malformed text, and any fields
							// read before this point stay set.
							LicenseID = new Guid(elt.InnerText);
						}
						if (elt.Name == "CustomerID")
						{
							CustomerID = elt.InnerText;
						}
						if (elt.Name == "Description")
						{
							Description = elt.InnerText;
						}
						if (elt.Name == "Email")
						{
							Email = elt.InnerText;
						}
						if (elt.Name == "Signature")
						{
							Signature = elt.InnerText;
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes Key unless bToLicServer is true, then LicenseID, CustomerID, Description, Email
		/// and Signature; subclasses append their own elements after these. Writing Key reads
		/// PublicKey, which needs the RSA key to be set.
		/// </summary>
		public virtual void CreateXmlContent(XmlElement elementTop, XmlDataDocument xmlDoc, bool bToLicServer)
		{
			XmlElement element;
			XmlText node;

			// We do not want the public key in xml version we send to the license server.
			if (!bToLicServer)
			{
				element = xmlDoc.CreateElement("Key");
				elementTop.AppendChild(element);
				node = xmlDoc.CreateTextNode(this.PublicKey);
				element.AppendChild(node);
            }

            element = xmlDoc.CreateElement("LicenseID");
			elementTop.AppendChild(element);
			node = xmlDoc.CreateTextNode(LicenseID.ToString());
			element.AppendChild(node);

			element = xmlDoc.CreateElement("CustomerID");
			elementTop.AppendChild(element);
			node = xmlDoc.CreateTextNode(CustomerID);
			element.AppendChild(node);

			element = xmlDoc.CreateElement("Description");
			elementTop.AppendChild(element);
			node = xmlDoc.CreateTextNode(Description);
			element.AppendChild(node);

			element = xmlDoc.CreateElement("Email");
			elementTop.AppendChild(element);
			node = xmlDoc.CreateTextNode(Email);
			element.AppendChild(node);

			element = xmlDoc.CreateElement("Signature");
			elementTop.AppendChild(element);
			node = xmlDoc.CreateTextNode(Signature);
			element.AppendChild(node);
		}

		public override string ToXml()
		{
			return this.ToXml(false);
		}

		/// <summary>
		/// Names the root element after XmlRootNodeName so that LicenseFactory.FromXml and the
		/// subclass FromXml recognise the output. The parameterless ToXml passes false, so its
		/// output includes the key.
		/// </summary>
		public string ToXml(bool bToLicServer)
		{
			XmlDataDocument xmlDoc = new XmlDataDocument();
			XmlElement rootElement = xmlDoc.CreateElement(XmlRootNodeName);
			xmlDoc.AppendChild(rootElement);
			CreateXmlContent(rootElement, xmlDoc, bToLicServer);

			return xmlDoc.OuterXml;
		}

		public virtual void FromDataReader(IDataReader dr)
		{
			// license_id must hold a non-null GUID string, since new Guid rejects null and
			// malformed text.
			LicenseID = new Guid(GetString(dr, "license_id"));
			CustomerID = GetString(dr, "customer_id");
			Description = GetString(dr, "description");
			Email = GetString(dr, "email");
			Signature = GetString(dr, "signature");
		}
		/// <summary>
		/// DBNull becomes null, and a value that is not a string also becomes null because of the
		/// as cast.
		/// </summary>
		protected string GetString(IDataReader dr, string name)
		{
			string val = null;
			object o = dr[name];
			if (o != System.DBNull.Value)
			{
				val = o as string;
			}
			return val;
		}
		/// <summary>
		/// DBNull becomes 0; other values go through Convert.ToInt32, which throws on text that is
		/// not a number.
		/// </summary>
		protected int GetInteger(IDataReader dr, string name)
		{
			int val = 0;
			object o = dr[name];
			if (o != System.DBNull.Value)
			{
				val = Convert.ToInt32(o);
			}
			return val;
		}

		public virtual void ToDataRow(DataRow dr)
		{
			dr["license_id"] = LicenseID;
			dr["customer_id"] = CustomerID;
			dr["description"] = Description;
			dr["email"] = Email;
			dr["signature"] = Signature;
		}
		#endregion

		#region Private functions
		/// <summary>
		/// Backing field for Signature; it stays null until set from XML, from a data row or by
		/// License.Sign.
		/// </summary>
		string m_strSign = null;
		/// <summary>
		/// Culture independent manual parsing of the expected DateTime format.
		/// </summary>
		/// <param name="strContainingDate"></param>
		/// <returns></returns>
		private DateTime m_ExtractIssueDate(string strContainingDate)
		{
			try
			{
				string tag = "Date of purchase: ";
				int index = strContainingDate.IndexOf(tag);
				string str_replace = strContainingDate.Substring(index + tag.Length, 10);
				string[] comps = str_replace.Split('/');
				int day = int.Parse(comps[0]);
				int month = int.Parse(comps[1]);
				int year = int.Parse(comps[2]);
				DateTime result = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc);
				return result;
			}
			catch (Exception)
			{
				throw new Exception("Wrong date format in description");
            }
        }
		#endregion
	}
}
