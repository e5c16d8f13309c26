/*
 * Loads a named table of measurement definitions from an XML file and turns it into a
 * MeasurementTable. LoadResource reads the file through XmlSerializer into an instance of this
 * class, whose nested structs mirror the XML elements, and then passes it to ToMeasurementTable.
 * That method walks the Measure entries one by one, builds a converter and the source and target
 * units for each, and keys the result by entry name. File and parse errors stop the load, while a
 * fault in one entry only drops that entry.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Privitix.Configuration;
using NLog;

namespace Privitix.Localization
{
    [XmlRoot("MeasurementTable")]
    public class MeasurementTableFile : ILocaleResourceFile<MeasurementTable>
    {
        /// <summary>
        /// A single logger shared by every instance, used by both the instance load and the static
        /// conversion.
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The Name of the Measurement
        /// </summary>
        private String m_strName;

        /// <summary>
        /// Stays null until deserialization fills it, so ToMeasurementTable depends on the
        /// serializer having set it.
        /// </summary>
        private List<MeasurementElement> m_Measurements;

        #region properties
        /// <summary>
        /// The Name of the Measurement
        /// </summary>
        [XmlAttribute("Name")]
        public String Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        /// <summary>
        /// Gives the XML shape &lt;Measurements&gt;&lt;Measure .../&gt;...&lt;/Measurements&gt;.
        /// The item name "Measure" decides the element name here, not the XmlRoot on
        /// MeasurementElement.
        /// </summary>
        [XmlArray("Measurements")]
        [XmlArrayItem("Measure", typeof(MeasurementElement))]
        public List<MeasurementElement> Measurements
        {
            get
            {
                return m_Measurements;
            }
            set
            {
                m_Measurements = value;
            }
        }
        #endregion

        #region ILocaleResource Members

        /// <summary>
        /// Opens and deserialises the XML table; read errors are logged and thrown again, while
        /// faults in single entries are only logged.
        /// </summary>
        public MeasurementTable LoadResource(string strFilePath)
        {
            // A failed read or parse leaves the catch by rethrowing, so this is never null by the
            // time it is converted below.
            MeasurementTableFile measurements = null;
            try
            {
                // A missing or unreadable path throws here and is logged by the catch below before
                // it propagates.
                using (FileStream fs = System.IO.File.OpenRead(strFilePath))
                {
                    m_nlog.Info("Loading MeasurementTable file {0}", strFilePath);
                    // The serializer builds a fresh MeasurementTableFile from the stream rather
                    // than filling the current instance, so the instance that calls LoadResource
                    // is left unchanged.
                    XmlSerializer xmlSer = new XmlSerializer(typeof (MeasurementTableFile));
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are rejected and no resolver is set, so the file cannot pull in
                    // external entities or expand entity definitions.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(fs, settings))
                    {
                        measurements = (MeasurementTableFile) xmlSer.Deserialize(reader);
                    }
                }
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error importing measurefile file", e);
                // Rethrowing the caught variable resets the exception's stack trace to this line.
                throw e;
            }

            return ToMeasurementTable(measurements);
        }
        #endregion

        /// <summary>
        /// Builds a table from the parsed file; a bad, duplicate or unconvertible entry is logged
        /// and skipped so the rest still load.
        /// </summary>
        private static MeasurementTable ToMeasurementTable(MeasurementTableFile mf)
        {
            string name = mf.Name;
            // Keys are entry names, compared with the dictionary's default string comparer. An
            // entry without a Name attribute makes ContainsKey throw, and the catch below drops
            // it.
            Dictionary<string, MeasurementTable.MeasureDefinition> definitions = new Dictionary<string, MeasurementTable.MeasureDefinition>();

            // A file with no Measurements element leaves this list null, which throws here.
            foreach (MeasurementElement mElement in mf.Measurements)
            {
                try
                {
                    Converter c = null;

                    // Only "Linear" builds a converter; "Custom" and other types leave it null and
                    // the entry is dropped.
                    if (mElement.Converter.Type == "Linear")
                    {
                        // The type string, always "Linear" at this point, goes to the constructor,
                        // and the settings follow through Initialize.
                        c = new LinearConverter(mElement.Converter.Type);
                        Dictionary<string, string> props = new Dictionary<string, string>();
                        foreach (XmlAttribute xa in mElement.Converter.Attributes)
                        {
                            // Every extra attribute on the Converter element, Type included, is
                            // passed on as a setting; a repeated attribute name throws and drops
                            // the entry.
                            props.Add(xa.Name, xa.Value);
                        }
                        // Any exception raised while the settings are applied is caught by the
                        // per-entry handler, so that entry is skipped.
                        c.Initialize(props);
                    }
                    else if (mElement.Converter.Type == "Custom")
                    {
                        m_nlog.Error("Custom converters not implemented. Support Type=\"Linear\" only");
                    }
                    else
                    {
                        m_nlog.Error("Unknown Converter found Type = {0}", mElement.Converter.Type);
                    }
                    if (c != null)
                    {
                        // The first entry with a name wins; later ones are logged and ignored.
                        if (!definitions.ContainsKey(mElement.Name))
                        {
                            // An absent Format element or Format attribute leaves this as an empty
                            // string, never null.
                            string strFmt = string.Empty;
                            if (!string.IsNullOrEmpty(mElement.Format.FormatString))
                            {
                                strFmt = mElement.Format.FormatString;
                            }
                            // Unit elements are structs, so a missing SourceUnit or TargetUnit
                            // gives a Unit whose name, symbol and plural are null rather than
                            // throwing here.
                            definitions.Add(mElement.Name, new MeasurementTable.MeasureDefinition(c,
                                new Unit(mElement.SourceUnit.Name, mElement.SourceUnit.Symbol, mElement.SourceUnit.Plural),
                                new Unit(mElement.TargetUnit.Name, mElement.TargetUnit.Symbol, mElement.TargetUnit.Plural),
                                strFmt));
                        }
                        else
                        {
                            m_nlog.Error("Multiple Measure Elements with same Name found in measure resource = {0} Measure element Name = {1}",
                                 mf.Name, mElement.Name);
                        }

                    }
                    else
                    {
                        m_nlog.Error("Missing Converter Element in Resource = {0} Measure element Name = {1}",
                                mf.Name, mElement.Name);
                    }
                }
                catch (Exception e)
                {
                    // The exception's type name is logged as the message, and the next line adds
                    // which resource and which entry failed.
                    m_nlog.ErrorException(e.GetType().FullName, e);
                    m_nlog.Error("Could not parse Measure Element in .measure Resource file. measure resource = {0} Measure element Name = {1}",
                        mf.Name, mElement.Name);
                }
            }


            // If every entry failed, the table is still returned, named, but with no definitions.
            return new MeasurementTable(name, definitions);
        }

        /// <summary>
        /// Structs are used for the element types, so an absent child element reads back as a
        /// default value with null strings instead of a null reference.
        /// </summary>
        [XmlRoot("Measurement")]
        public struct MeasurementElement
        {
            private string m_strMeasureName;
            private FormatElement m_Format;
            private ConverterElement m_Converters;
            private UnitElement m_SourceUnit;
            private UnitElement m_TargetUnit;

            [XmlAttribute("Name")]
            public string Name
            {
                get
                {
                    return m_strMeasureName;
                }
                set
                {
                    m_strMeasureName = value;
                }
            }

            [XmlElement("Format")]
            public FormatElement Format
            {
                get
                {
                    return m_Format;
                }
                set
                {
                    m_Format = value;
                }
            }

            [XmlElement("Converter")]
            public ConverterElement Converter
            {
                get
                {
                    return m_Converters;
                }
                set
                {
                    m_Converters = value;
                }
            }

            [XmlElement("SourceUnit")]
            public UnitElement SourceUnit
            {
                get
                {
                    return m_SourceUnit;
                }
                set
                {
                    m_SourceUnit = value;
                }
            }

            [XmlElement("TargetUnit")]
            public UnitElement TargetUnit
            {
                get
                {
                    return m_TargetUnit;
                }
                set
                {
                    m_TargetUnit = value;
                }
            }
        }

        /// <summary>
        /// Type binds to the named attribute. Attributes with other names go into Attributes
        /// through XmlAnyAttribute.
        /// </summary>
        [XmlRoot("Converter")]
        public struct ConverterElement
        {
            private string m_strType;
            private List<XmlAttribute> m_Attributes;

            [XmlAttribute("Type")]
            public string Type
            {
                get
                {
                    return m_strType;
                }
                set
                {
                    m_strType = value;
                }
            }

            /// <summary>
            /// Collects the converter attributes that have no named property.
            /// </summary>
            [XmlAnyAttribute]
            public List<XmlAttribute> Attributes
            {
                get
                {
                    return m_Attributes;
                }
                set
                {
                    m_Attributes = value;
                }
            }
        }

        /// <summary>
        /// Holds the three attributes of one unit element. ToMeasurementTable passes them into the
        /// Unit constructor as name, symbol and plural.
        /// </summary>
        [XmlRoot("Unit")]
        public struct UnitElement
        {
            private string m_strSymbol;
            private string m_strName;
            private string m_strPlural;


            [XmlAttribute("Name")]
            public string Name
            {
                get
                {
                    return m_strName;
                }
                set
                {
                    m_strName = value;
                }
            }

            [XmlAttribute("Symbol")]
            public string Symbol
            {
                get
                {
                    return m_strSymbol;
                }
                set
                {
                    m_strSymbol = value;
                }
            }

            [XmlAttribute("Plural")]
            public string Plural
            {
                get
                {
                    return m_strPlural;
                }
                set
                {
                    m_strPlural = value;
                }
            }
        }

        /// <summary>
        /// The attribute has the same name as its element, so the XML reads &lt;Format
        /// Format="..."/&gt;.
        /// </summary>
        [XmlRoot("Format")]
        public struct FormatElement
        {
            private string m_strFormat;
            [XmlAttribute("Format")]
            public string FormatString
            {
                get
                {
                    return m_strFormat;
                }
                set
                {
                    m_strFormat = value;
                }
            }
        }
    }
}
