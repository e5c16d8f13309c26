/*
 * Picks a concrete license type, either from the root element name of license XML or from a
 * type-name string. FromXml compares each top-level element with the XmlRootNodeName of a fresh
 * ServerLicense and SupportAndUpdateLicense. It returns a new, empty instance of the first match,
 * so the caller must still call FromXml on it to load the data.
 */
using System;
using System.Reflection;
using System.Xml;
using NLog;

namespace Privitix.License
{
	public class LicenseFactory
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        private static Assembly m_currentAssembly = Assembly.GetAssembly(typeof(LicenseFactory));

        public static WelmeRelLicense FromXml(string xml)
        {
            System.Xml.XmlDataDocument xmlDoc = new System.Xml.XmlDataDocument();
            // With a null resolver, loading does not fetch external DTDs or entities.
            xmlDoc.XmlResolver = null;

            xmlDoc.LoadXml(xml);

            if(xmlDoc.ChildNodes.Count == 0)
            {
                throw new System.ArgumentException("Invalid xml");
            }

            foreach(XmlElement xmlElt in xmlDoc.ChildNodes)
            {
                if(xmlElt.Name == new Privitix.License.ServerLicense().XmlRootNodeName)
                {
                    return new Privitix.License.ServerLicense();
                }
                if(xmlElt.Name == new Privitix.License.SupportAndUpdateLicense().XmlRootNodeName)
                {
                    return new Privitix.License.SupportAndUpdateLicense();
                }				
            }
            // Reached when no top-level element matches either known root name.
            throw new System.ArgumentException("Invalid top node in licence");
        }

        public static WelmeRelLicense FromBoType(string bo_type)
        {
            // bo_type must be the full name of a type in the assembly defining WelmeRelLicense,
            // such as ServerLicense's full name. The type needs a public parameterless
            // constructor, and the cast fails when it does not derive from WelmeRelLicense.
            return (WelmeRelLicense)Activator.CreateInstance(typeof(WelmeRelLicense).Assembly.GetName().Name, bo_type).Unwrap();
        }
    }
}
