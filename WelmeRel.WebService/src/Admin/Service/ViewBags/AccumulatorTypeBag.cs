/*
 * Flattens a configured AccumulatorType into fields ready for JSON. The converting constructor
 * copies the type's identity fields. It then creates an Accumulator from the type only to read
 * class-level keys and the list of defined settings, and keeps just the settings that have a
 * non-null value on the type. Each kept value is wrapped in a Setting, so the JSON shows it as an
 * object with a Value member.
 */
using System.Collections.Generic;
using Jayrock.Json.Conversion;
using WelmeRel.Online.Accumulator;


namespace WelmeRel.Admin.Service.ViewBags
{
    [Privitix.Serialization.Serialize]
    public class AccumulatorTypeBag : Privitix.Web.ViewBag, IJsonExportable
    {
        public AccumulatorTypeBag()
            : base()
        {
        }

        /// <summary>
        /// accType must not be null. CreateAccumulator runs once per construction, and the
        /// resulting accumulator is used only to read ClassNameLocaleKey, MeasureKey and
        /// DefinedSettings.
        /// </summary>
        public AccumulatorTypeBag(AccumulatorType accType)
            : base()
        {
            Accumulator acc = accType.CreateAccumulator();

            this.ID = accType.ID;
            this.Name = accType.Name;
            this.Description = accType.Description;
            this.ApplicationID = accType.ApplicationID;
            this.TypeName = accType.TypeName;

            this.ClassNameLocaleKey = acc.ClassNameLocaleKey;
            this.MeasureKey = acc.MeasureKey;

            // Settings is always a new, non-null map here, unlike in the parameterless constructor
            // and Empty.
            this.Settings = new Dictionary<string, Setting>();
            // The loop follows the accumulator's definitions, not accType.Settings, so values
            // stored under names no definition lists never reach the bag. Example: definitions A
            // and B with type values A=5 and B=null gives Settings holding only A, whose Value is
            // 5.
            foreach (Accumulator.SettingDefinition def in acc.DefinedSettings)
            {
                object val = accType.Settings[def.Name];
                // A null value skips the setting entirely, so the map has no key for it instead of
                // an entry with a null Value.
                if (val != null)
                {
                    Setting s = new Setting();
                    s.Value = val;
                    this.Settings[def.Name] = s;
                }
            }
        }

        [Privitix.Serialization.Serialize("id")]
        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        private int iD;

        [Privitix.Serialization.Serialize]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private string name;

        [Privitix.Serialization.Serialize]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        private string description;

        [Privitix.Serialization.Serialize]
        public int ApplicationID
        {
            get { return applicationID; }
            set { applicationID = value; }
        }
        private int applicationID;

        [Privitix.Serialization.Serialize]
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }
        private string typeName;

        [Privitix.Serialization.Serialize]
        public string ClassNameLocaleKey
        {
            get { return classNameLocaleKey; }
            set { classNameLocaleKey = value; }
        }
        private string classNameLocaleKey;

        [Privitix.Serialization.Serialize]
        public string MeasureKey
        {
            get { return measureKey; }
            set { measureKey = value; }
        }
        private string measureKey;

        [Privitix.Serialization.Serialize]
        public Dictionary<string, Setting> Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        private Dictionary<string, Setting> settings;

        /// <summary>
        /// Only ID is set, to 0. Name, keys and Settings stay null, and AccumulatorBag.Empty uses
        /// this as its Type.
        /// </summary>
        public static AccumulatorTypeBag Empty
        {
            get
            {
                return new AccumulatorTypeBag()
                {
                    ID = 0
                };
            }
        }

        #region IJsonExportable Members

        public void Export(ExportContext context, Jayrock.Json.JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        #endregion

        /// <summary>
        /// Wraps one value of any type so each setting serializes as an object with its own Value
        /// member rather than as a bare value.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public class Setting
        {
            [Privitix.Serialization.Serialize]
            public object Value
            {
                get { return value; }
                set { this.value = value; }
            }
            private object value;
        }
    }
}
