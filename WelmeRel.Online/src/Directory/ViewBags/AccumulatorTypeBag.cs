/*
 * Flattens an AccumulatorType into a page-ready bag. The conversion constructor creates an
 * accumulator instance from the type to read its class-level keys and its list of defined
 * settings. It then copies the type's own fields and the non-null values of those settings. Export
 * hands the bag to the Privitix serializer, so Jayrock writes the same JSON.
 */
using System.Collections.Generic;

using Jayrock.Json.Conversion;
using Jayrock.Json;

using WelmeRel.Online.Accumulator;

using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class AccumulatorTypeBag : ViewBag, IJsonExportable
    {
        public AccumulatorTypeBag()
        {
        }

        /// <summary>
        /// accType and its MessageField must be non-null, since both are dereferenced without
        /// checks.
        /// </summary>
        public AccumulatorTypeBag(AccumulatorType accType)
        {
            // The accumulator built here is used only to read ClassNameLocaleKey, MeasureKey and
            // DefinedSettings; its type ID is set to match before reading.
            WelmeRel.Online.Accumulator.Accumulator acc = accType.CreateAccumulator();
            acc.AccumulatorTypeID = accType.ID;

            ID = accType.ID;
            Name = accType.Name;
            Description = accType.Description;
            ApplicationID = accType.ApplicationID;
            TypeName = accType.TypeName;
            ClassNameLocaleKey = acc.ClassNameLocaleKey;
            MeasureKey = acc.MeasureKey;
            MsgFieldID = accType.MessageField.ID;

            // Only settings the accumulator defines are looked up, and each value is wrapped in a
            // Setting object. A defined setting whose stored value is null is left out, so a
            // missing key in Settings means no value rather than a null value.
            Settings = new Dictionary<string, Setting>();
            foreach (WelmeRel.Online.Accumulator.Accumulator.SettingDefinition definedSetting in acc.DefinedSettings)
            {
                object value = accType.Settings[definedSetting.Name];
                if (value != null)
                {
                    Setting setting = new Setting();
                    setting.Value = value;
                    Settings[definedSetting.Name] = setting;
                }
            }
        }
		
		[Serialize("id")]
		public int ID { get; set; }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string Description { get; set; }

        [Serialize]
        public int ApplicationID { get; set; }

        /// <summary>
        /// Unique name (ID) for the accumulator type instance.
        /// </summary>
        [Serialize]
        public string TypeName { get; set; }

        /// <summary>
        /// Locale key for the class name (instance type).
        /// </summary>
        [Serialize]
        public string ClassNameLocaleKey { get; set; }

        /// <summary>
        /// Locale key for the accumulator measure.
        /// </summary>
        [Serialize]
        public string MeasureKey { get; set; }

        /// <summary>
        /// Setting values for parameterized accumulators.
        /// </summary>
        [Serialize]
        public Dictionary<string, Setting> Settings { get; set; }

        /// <summary>
        /// The id of the message field mapped by the accumulator.
        /// </summary>
        [Serialize]
        public int MsgFieldID { get; set; }

        /// <summary>
        /// Only ID is set; every other field keeps its default, so Settings is null here.
        /// </summary>
        public static AccumulatorTypeBag Empty
        {
            get
            {
                AccumulatorTypeBag bag = new AccumulatorTypeBag();
                bag.ID = 0;
                return bag;
            }
        }

        public void Export(ExportContext context, JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        // @used in the AccSettingDataSource
        [Serialize]
        public class Setting
        {
            [Serialize]
            public object Value { get; set; }
        }
    }
}
