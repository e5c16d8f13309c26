/*
 * A license that grants a number of users, on top of the common WelmeRelLicense fields. Each
 * override calls the base version first and then handles LicensedUsers. FromXml reads it from the
 * LicensedUsers element, and CreateXmlContent appends that element after the common ones.
 * FromDataReader and ToDataRow map it to the licensed_users column. Because PropertyString
 * includes the count, changing it breaks an existing signature.
 */
using System;
using System.Xml;
using System.Data;

namespace Privitix.License
{
    public class ServerLicense : WelmeRelLicense
    {

        #region Class members
        int m_licensedUsers;
        #endregion

        #region Constructors
        public ServerLicense()
        {
        }
        #endregion
        #region Properties
        public override string XmlRootNodeName
        {
            get { return "WelmeRel.License"; }
        }
        public int LicensedUsers
        {
            get { return m_licensedUsers; }
            set { m_licensedUsers = value; }
        }
        protected override string PropertyString
        {
            // The order is CustomerID, LicenseID, Description, LicensedUsers, Email, with no
            // separators; for example, 10 users and email "a@b" end the text with "10a@b".
            // CustomerID must be non-null because ToString is called on it.
            get { return CustomerID.ToString() + LicenseID.ToString() + Description + LicensedUsers.ToString() + Email; }
        }
        #endregion

        #region Public Functions
        public override void FromXml(string xml)
        {
            // The base call has already parsed the common fields and rejected an empty document;
            // the XML is parsed a second time here for the extra element.
            base.FromXml(xml);
            XmlDataDocument xmlDoc = new XmlDataDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(xml);

            foreach (XmlElement xmlElt in xmlDoc.ChildNodes)
            {
                if (xmlElt.Name == XmlRootNodeName)
                {
                    foreach (XmlElement elt in xmlElt)
                    {

                        // If the element is missing, LicensedUsers keeps its previous value, which
                        // is 0 on a new instance.
                        if (elt.Name == "LicensedUsers")
                        {
                            try
                            {
                                LicensedUsers = int.Parse(elt.InnerText);
                            }
                            catch (Exception)
                            {
                                throw new ParseErrorException("Unable to parse LicensedUsrers.");
                            }
                        }
                    }
                }
            }
        }

        public override void CreateXmlContent(XmlElement elementTop, XmlDataDocument xmlDoc, bool bToLicServer)
        {
            base.CreateXmlContent(elementTop, xmlDoc, bToLicServer);

            XmlElement licensedUsers;
            XmlText licensedUsersNode;

            // Appended after the base elements, inside the same root element.
            licensedUsers = xmlDoc.CreateElement("LicensedUsers");
            elementTop.AppendChild(licensedUsers);
            licensedUsersNode = xmlDoc.CreateTextNode(LicensedUsers.ToString());
            licensedUsers.AppendChild(licensedUsersNode);
        }

        public override void FromDataReader(IDataReader dr)
        {
            base.FromDataReader(dr);

            // A DBNull column yields 0 through GetInteger.
            LicensedUsers = GetInteger(dr, "licensed_users");
        }

        public override void ToDataRow(DataRow dr)
        {
            base.ToDataRow(dr);
            dr["licensed_users"] = LicensedUsers;
        }

        public override string ToString()
        {
            return string.Format("{0} licenses for {1}", LicensedUsers, Email);
        }

        
        #endregion
    }
}
