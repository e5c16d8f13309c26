/*
 * Holds one accumulator's state for a page: its type, enabled flag, current value and latest entry
 * with their times, and a settings map. Each part is serialized under the name its Serialize
 * attribute gives, with ID written as "id".
 */
using System;
using System.Collections.Generic;

using Jayrock.Json.Conversion;
using Jayrock.Json;

using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
	/// <summary>
	/// Accumulator usage counter sent to pages as JSON via Privitix serialization; Export lets
	/// Jayrock write it through the same serializer.
	/// </summary>
	[Serialize]
    public class AccumulatorBag : ViewBag, IJsonExportable
    {
        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public AccumulatorTypeBag Type { get; set; }

        [Serialize]
        public bool Enabled { get; set; }

        [Serialize]
        public double CurrentValue { get; set; }

        [Serialize]
        public DateTime CurrentValueTime { get; set; }

        [Serialize]
        public double LatestEntry { get; set; }

        [Serialize]
        public DateTime LatestEntryTime { get; set; }

        [Serialize]
        public Dictionary<string, object> Settings { get; set; }

        /// <summary>
        /// Each read builds a new bag, so callers can change it freely. The current-value time is
        /// stamped with the present UTC time, while the latest-entry time is DateTime.MinValue;
        /// Enabled stays false and Settings stays null.
        /// </summary>
        public static AccumulatorBag Empty
        {
            get
            {
                AccumulatorBag bag = new AccumulatorBag();
                bag.ID = 0;
                bag.Type = AccumulatorTypeBag.Empty;
                bag.CurrentValue = 0;
                bag.CurrentValueTime = DateTime.UtcNow;
                bag.LatestEntry = 0;
                bag.LatestEntryTime = DateTime.MinValue;
                return bag;
            }
        }

        public void Export(ExportContext context, JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }
    }
}
