using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Stores parameter values as one XML text: a Parameter element per value with its name, type,
    /// assembly and visibility, holding the value as written by XmlSerializer.
    /// </summary>
    internal static class ParameterValuesXml
    {
        /// <summary>
        /// Cache of type name to Type. It also keeps null for names that failed to load, so they
        /// are not retried. It is keyed by type name only: the first assembly seen for a name wins.
        /// Guarded by its own lock.
        /// </summary>
        private static readonly Dictionary<string, Type> m_nameToType = new Dictionary<string, Type>();

        /// <summary>
        /// A null set gives an empty Parameters element. Null values are skipped. For example:
        /// &lt;Parameters&gt;&lt;Parameter name="Period" type="…" assembly="…"
        /// visible="1"&gt;…&lt;/Parameter&gt;&lt;/Parameters&gt;.
        /// </summary>
        public static string ToXml(ParameterValues parameters)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("Parameters");
                if (parameters != null)
                {
                    parameters.ForEach(delegate(string strName, ReportParameter parameter)
                    {
                        if (parameter == null)
                            return;
                        writer.WriteStartElement("Parameter");
                        writer.WriteAttributeString("name", strName);
                        writer.WriteAttributeString("type", parameter.GetType().FullName);
                        // Only the simple assembly name is stored, so loading does not depend on
                        // an assembly version.
                        writer.WriteAttributeString("assembly", parameter.GetType().Assembly.GetName().Name);
                        writer.WriteAttributeString("visible", parameter.Visible ? "1" : "0");
                        // The attributes above have to be written before the serializer adds the
                        // element content.
                        new XmlSerializer(parameter.GetType()).Serialize(writer, parameter);
                        writer.WriteEndElement();
                    });
                }
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Null or empty text gives an empty set. Parameters whose type cannot be loaded, or that
        /// have no value element, are dropped without error.
        /// </summary>
        public static ParameterValues FromXml(string strXml)
        {
            ParameterValues parameters = new ParameterValues();
            if (string.IsNullOrEmpty(strXml))
                return parameters;

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(strXml);
            foreach (XmlElement element in doc.DocumentElement.SelectNodes("Parameter"))
            {
                Type type = GetType(element.GetAttribute("assembly"), element.GetAttribute("type"));
                XmlElement valueElement = null;
                foreach (XmlNode child in element.ChildNodes)
                {
                    // The first element child is the value; whitespace and text nodes are skipped.
                    if (child is XmlElement)
                    {
                        valueElement = (XmlElement)child;
                        break;
                    }
                }
                if (type == null || valueElement == null)
                    continue;

                // Read from the element's text: under Mono an XmlNodeReader gives an object member's typed
                // value (xsi:type) back as XML nodes.
                using (XmlReader reader = XmlReader.Create(new StringReader(valueElement.OuterXml)))
                {
                    ReportParameter parameter = (ReportParameter)new XmlSerializer(type).Deserialize(reader);
                    // Visible unless the attribute is exactly "0"; a missing attribute reads as ""
                    // and so counts as visible.
                    parameter.Visible = element.GetAttribute("visible") != "0";
                    parameters.AddParameter(element.GetAttribute("name"), parameter);
                }
            }
            return parameters;
        }

        private static Type GetType(string strAssembly, string strType)
        {
            lock (m_nameToType)
            {
                Type type;
                if (!m_nameToType.TryGetValue(strType, out type))
                {
                    try
                    {
                        type = Assembly.Load(new AssemblyName(strAssembly)).GetType(strType);
                    }
                    catch (Exception)
                    {
                        type = null;
                    }
                    m_nameToType[strType] = type;
                }
                return type;
            }
        }
    }
}
