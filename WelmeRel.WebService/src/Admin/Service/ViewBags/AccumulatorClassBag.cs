/*
 * Describes a kind of counter for the admin client: its type name, locale key, whether users may
 * edit it, and the settings it defines. It only stores what callers assign, and Export routes
 * Jayrock through the Privitix serializer so both give the same JSON.
 */
using System.Collections.Generic;
using Jayrock.Json.Conversion;
using WelmeRel.Online.Accumulator;


namespace WelmeRel.Admin.Service.ViewBags
{
    [Privitix.Serialization.Serialize]
    public class AccumulatorClassBag : Privitix.Web.ViewBag, IJsonExportable
    {
        public AccumulatorClassBag()
            : base()
        {
        }

        [Privitix.Serialization.Serialize]
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }
        private string typeName;

        [Privitix.Serialization.Serialize]
        public string LocaleKey
        {
            get { return localeKey; }
            set { localeKey = value; }
        }
        private string localeKey;

        [Privitix.Serialization.Serialize]
        public bool UserEditable
        {
            get { return userEditable; }
            set { userEditable = value; }
        }
        private bool userEditable;

        /// <summary>
        /// These are the accumulator's own SettingDefinition objects, not copies, so their JSON
        /// form follows whatever Privitix does with that type.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public IEnumerable<Accumulator.SettingDefinition> DefinedSettings
        {
            get { return definedSettings; }
            set { definedSettings = value; }
        }
        private IEnumerable<Accumulator.SettingDefinition> definedSettings;

        /// <summary>
        /// Each read returns a new instance with every member at its default: null strings, null
        /// DefinedSettings and UserEditable false.
        /// </summary>
        public static AccumulatorClassBag Empty
        {
            get
            {
                return new AccumulatorClassBag();
            }
        }

        #region IJsonExportable Members

        public void Export(ExportContext context, Jayrock.Json.JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        #endregion
    }
}
