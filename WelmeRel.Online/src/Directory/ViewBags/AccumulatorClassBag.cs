using System.Collections.Generic;

using Privitix.Web;
using Privitix.Serialization;

using Jayrock.Json.Conversion;
using Jayrock.Json;

namespace WelmeRel.Online.Directory.ViewBags
{
	/// <summary>
	/// Describes one accumulator class and its defined settings for the page; Export sends it
	/// through Privitix's JSON serializer.
	/// </summary>
	[Serialize]
    public class AccumulatorClassBag : ViewBag, IJsonExportable
    {
        [Serialize]
        public string TypeName { get; set; }

        [Serialize]
        public string LocaleKey { get; set; }

        [Serialize]
        public bool UserEditable { get; set; }

        [Serialize]
        public IEnumerable<WelmeRel.Online.Accumulator.Accumulator.SettingDefinition> DefinedSettings { get; set; }

        /// <summary>
        /// Every property is left at its default, so TypeName, LocaleKey and DefinedSettings are
        /// null.
        /// </summary>
        public static AccumulatorClassBag Empty
        {
            get
            {
                return new AccumulatorClassBag();
            }
        }

        public void Export(ExportContext context, JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }
    }
}
