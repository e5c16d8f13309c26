/*
 * Describes ATrack devices to the directory framework: the "ATrack" namespace, the "Unit ID"
 * label, password support with a default password, four default meta fields, a default mapping for
 * the Ignition field and the _GprsSettings command. GetReportFormat builds the report layout from
 * the AT$FORM or AT$SATC meta field together with AT$FMSC, then caches it in one of two fields.
 * Because of that cache, later changes to those meta fields are not seen by a format that has
 * already been parsed. GetIgnition_DriverID_Mode reads the boolean meta field that
 * SetDefaultMetaFields registers.
 */
using System;
using System.Collections.Generic;

using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;

namespace WelmeRel.ATrack
{
    public abstract class ATrackDeviceDefinition : DeviceDefinition
    { 
        #region Properties 
        protected override string NamespaceName
        {
            get { return "ATrack"; }
        }

        [Serialize]
        public override string DeviceIdentifierLabel
        {
            get { return "Unit ID"; }
        }

        [Serialize]
        public override bool SupportsDevicePassword
        {
            get { return true; }            
        }

        [Serialize]
        public override string DefaultDevicePassword
        {
            get { return "12345"; }
        }

        #endregion

        //ReportFormat - Parsed Report packet format from "AT$FORM" and "AT$SATC".
        private ReportFormat m_format = null;
        /// <summary>
        /// Iridium counterpart of m_format; both stay null until GetReportFormat first runs for
        /// their flag, and nothing in this class resets them.
        /// </summary>
        private ReportFormat m_formatIridium = null;

        #region Helper methods

        /// <summary>
        /// Adds no device-specific message fields, so retListEntries is left as the caller passed
        /// it.
        /// </summary>
        protected override void InstallMessageFields(MessageNamespace deviceNamespace, List<DeviceFieldProperty> retListEntries)
        {
        }

        /// <summary>
        /// The format is parsed once per bIsIridium value and cached; later calls return the
        /// cached format for the flag they pass.
        /// </summary>
        public ReportFormat GetReportFormat(bool bIsIridium)
        {
            // The flag picks the cache field, so Iridium and standard reports keep independent
            // formats even though both share AT$FMSC.
            ReportFormat format = bIsIridium ? m_formatIridium : m_format;
            if (format == null)
            {
                format = new ReportFormat();

                // A missing meta field yields null, which is passed to ReportFormat.Parse as it
                // is.
                DeviceDefinitionMetaField meta = 
                    (bIsIridium) ? GetMetaFieldByName("AT$SATC") : GetMetaFieldByName("AT$FORM");

                string strForm = meta != null ? (string)meta.Value : null;

                meta = GetMetaFieldByName("AT$FMSC");
                string strFmsc = meta != null ? (string)meta.Value : null;

                format = ReportFormat.Parse(strForm, strFmsc);
                // If Parse returns null, the cache stays null and the meta fields are parsed again
                // on the next call.
                if (bIsIridium)
                    m_formatIridium = format;
                else
                    m_format = format;
            }

            return format; 
        }

        public bool GetIgnition_DriverID_Mode()
        {
            DeviceDefinitionMetaField meta = GetMetaFieldByName("Ignition_DriverID_Mode");
            // Falls back to false when the meta field is absent, matching the default registered
            // in SetDefaultMetaFields.
            return meta != null ? (bool)meta.Value : false;
        }

        protected override void SetDefaultMetaFields(List<DeviceDefinitionMetaField> listMetaFields)
        {
            // The three format strings start empty, so GetReportFormat parses empty text until a
            // device definition sets real values.
            listMetaFields.Add(new DeviceDefinitionMetaField("AT$FORM", typeof(string), ""));
            listMetaFields.Add(new DeviceDefinitionMetaField("AT$SATC", typeof(string), ""));
            listMetaFields.Add(new DeviceDefinitionMetaField("AT$FMSC", typeof(string), ""));
            listMetaFields.Add(new DeviceDefinitionMetaField("Ignition_DriverID_Mode", typeof(bool), false));
        }

        /// <summary>
        /// Only an incoming field named "Ignition" gets a default entry, mapped to the default
        /// namespace's Ignition field. Every other name returns null, so no default mapping is made
        /// for it.
        /// </summary>
        protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(MessageField inField, MessageFieldDictionary defaultMapper)
        {
            MessageFieldDictionaryEntry? entry = null;
            MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
            MessageFieldReader reader = MessageFieldReader.GetReader();
            switch (inField.Name)
            {
                case "Ignition":
                    entry = defaultMapper.NewFieldEntry(inField,
                                                        reader.FindMessageField("Ignition", ns).Value,
                                                        true);
                    break;
            }
            return entry;
        }

        /// <summary>
        /// Only _GprsSettings is registered, with the single string "sms". Every other gate command
        /// returns null.
        /// </summary>
        protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
        {
            DeviceDefinitionCommandProperty? commad = null;
            switch (gateCommand.Name)
            {
                case "_GprsSettings":
                    commad = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "sms" });
                    break;
            }

            return commad;
        }

        public override List<Type> Dependencies
        {
            get
            {
                // A new list is built on each access, so callers may change it without affecting
                // later reads.
                List<Type> types = new List<Type>();
                types.Add(typeof(ATrackTcpListener));
                return types;
            }
        }
        #endregion
    }
}
