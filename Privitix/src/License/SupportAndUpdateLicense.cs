/*
 * License for support and updates, carrying a credit, a server ID and a version on top of the
 * common WelmeRelLicense fields. As in ServerLicense, each override runs the base version first
 * and then handles these three values. In XML they are the elements Credit, ServerID and Version;
 * in the database they are the columns credit, server_id and version. The signed text also
 * includes the type's full name, so it differs from the text another license type would build from
 * equal fields.
 */
using System;
using System.Xml;
using System.Data;

using NLog;

namespace Privitix.License
{
    public class SupportAndUpdateLicense : WelmeRelLicense
    {

        #region Constructors
        public SupportAndUpdateLicense()
        {
        }
        #endregion

        #region Class members
        int m_iCredit;
        string m_strServerID;
        int m_iVersion;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion
        #region Properties

        public override string XmlRootNodeName
        {
            get { return "WelmeRel.SupportAndUpdateLicense"; }
        }

        public int Credit
        {
            get { return m_iCredit; }
            set { m_iCredit = value; }
        }

        public string ServerID
        {
            get { return m_strServerID; }
            set { m_strServerID = value; }
        }

        public int Version
        {
            get { return m_iVersion; }
            set { m_iVersion = value; }
        }

        protected override string PropertyString
        {
            // The order is CustomerID, LicenseID, Description, Email, Credit, ServerID, the type's
            // full name, then Version, joined without separators. For example, Credit 3, a null
            // ServerID and Version 2 contribute "3", nothing, the type name, then "2". A null
            // ServerID adds nothing because string concatenation treats null as empty, but
            // CustomerID must be non-null for its ToString call.
            get { return CustomerID.ToString() + LicenseID.ToString() + Description + Email + Credit + ServerID + this.GetType().FullName + Version; }
        }

        #endregion

        #region Public Functions
        public override void FromXml(string xml)
        {
            // The base call fills the common fields and throws on an empty document before this
            // second parse.
            base.FromXml(xml);
            System.Xml.XmlDataDocument xmlDoc = new System.Xml.XmlDataDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);

            foreach (XmlElement xmlElt in xmlDoc.ChildNodes)
            {
                if (xmlElt.Name == XmlRootNodeName)
                {
                    foreach (XmlElement elt in xmlElt)
                    {

                        // Missing elements leave their previous values. An unparsable Credit or
                        // Version throws ParseErrorException after the common fields and any
                        // earlier elements have already been assigned.
                        if (elt.Name == "Credit")
                        {
                            try
                            {
                                Credit = int.Parse(elt.InnerText);
                            }
                            catch (Exception)
                            {
                                throw new ParseErrorException("Unable to parse Credit.");
                            }
                        }
                        else if (elt.Name == "ServerID")
                        {
                            ServerID = elt.InnerText;
                        }
                        else if (elt.Name == "Version")
                        {
                            try
                            {
                                Version = int.Parse(elt.InnerText);
                            }
                            catch (Exception)
                            {
                                throw new ParseErrorException("Unable to parse Version.");
                            }
                        }
                    }
                }
            }
        }

        public override void CreateXmlContent(XmlElement elementTop, XmlDataDocument xmlDoc, bool bToLicServer)
        {
            base.CreateXmlContent(elementTop, xmlDoc, bToLicServer);

            XmlElement credit, serverID, version;
            XmlText creditNode, serverIDNode, versionNode;

            // The three elements are appended in the order Credit, ServerID, Version, after the
            // base elements.
            credit = xmlDoc.CreateElement("Credit");
            elementTop.AppendChild(credit);
            creditNode = xmlDoc.CreateTextNode(Credit.ToString());
            credit.AppendChild(creditNode);

            serverID = xmlDoc.CreateElement("ServerID");
            elementTop.AppendChild(serverID);
            serverIDNode = xmlDoc.CreateTextNode(this.ServerID);
            serverID.AppendChild(serverIDNode);

            version = xmlDoc.CreateElement("Version");
            elementTop.AppendChild(version);
            versionNode = xmlDoc.CreateTextNode(Version.ToString());
            version.AppendChild(versionNode);

        }

        public override void FromDataReader(IDataReader dr)
        {
            base.FromDataReader(dr);

            // DBNull columns give 0 for the two integers and null for ServerID.
            Credit = GetInteger(dr, "credit");
            ServerID = GetString(dr, "server_id");
            Version = GetInteger(dr, "version");
        }

        public override void ToDataRow(DataRow dr)
        {
            base.ToDataRow(dr);
            // The column names match the ones FromDataReader reads.
            dr["credit"] = Credit;
            dr["server_id"] = ServerID;
            dr["version"] = Version;
        }

        public override string ToString()
        {
            return "Support license";
        }

        #endregion
    }
}
