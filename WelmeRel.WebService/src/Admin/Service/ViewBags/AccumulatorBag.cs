/*
 * Holds the current state of one counter (ID, type, enabled flag, value, latest entry and
 * settings) as a plain property bag that callers fill in. Empty gives a placeholder instance, and
 * Export hands the object to the Privitix serializer.
 */
using System;
using System.Collections.Generic;
using Jayrock.Json.Conversion;


namespace WelmeRel.Admin.Service.ViewBags
{
    /// <summary>
    /// View of one counter as the browser client sees it. The Privitix Serialize attributes decide
    /// which members are written, and Export sends Jayrock through the same serializer, so both
    /// paths give the same JSON.
    /// </summary>
    [Privitix.Serialization.Serialize]
    public class AccumulatorBag : Privitix.Web.ViewBag, IJsonExportable
    {
        public AccumulatorBag()
            : base()
        {
        }

        /// <summary>
        /// Only ID passes an explicit JSON name, so it is written as "id". The other members pass
        /// no name to the attribute.
        /// </summary>
        [Privitix.Serialization.Serialize("id")]
        public int ID
        {
            get { return iD; }
            set { iD = value; }
        }
        private int iD;

        [Privitix.Serialization.Serialize]
        public AccumulatorTypeBag Type
        {
            get { return type; }
            set { type = value; }
        }
        private AccumulatorTypeBag type;

        [Privitix.Serialization.Serialize]
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
        private bool enabled;

        /// <summary>
        /// CurrentValue with CurrentValueTime and LatestEntry with LatestEntryTime are separate
        /// pairs. Nothing here keeps them in step, so callers set each pair together.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public double CurrentValue
        {
            get { return currentValue; }
            set { currentValue = value; }
        }
        private double currentValue;

        [Privitix.Serialization.Serialize]
        public DateTime CurrentValueTime
        {
            get { return currentValueTime; }
            set { currentValueTime = value; }
        }
        private DateTime currentValueTime;

        [Privitix.Serialization.Serialize]
        public double LatestEntry
        {
            get { return latestEntry; }
            set { latestEntry = value; }
        }
        private double latestEntry;

        [Privitix.Serialization.Serialize]
        public DateTime LatestEntryTime
        {
            get { return latestEntryTime; }
            set { latestEntryTime = value; }
        }
        private DateTime latestEntryTime;

        /// <summary>
        /// Settings is an untyped name-to-value map. Empty leaves it null, so the client can
        /// receive null instead of an empty object.
        /// </summary>
        [Privitix.Serialization.Serialize]
        public Dictionary<string, object> Settings
        {
            get { return settings; }
            set { settings = value; }
        }
        private Dictionary<string, object> settings;

        /// <summary>
        /// Each read builds a new instance, so callers can change the result freely.
        /// CurrentValueTime takes DateTime.UtcNow at the moment of the read, while LatestEntryTime
        /// is DateTime.MinValue. Enabled stays false and Settings stays null.
        /// </summary>
        public static AccumulatorBag Empty
        {
            get
            {
                return new AccumulatorBag()
                {
                    ID = 0,
                    Type = AccumulatorTypeBag.Empty,
                    CurrentValue = 0,
                    CurrentValueTime = DateTime.UtcNow,
                    LatestEntry = 0,
                    LatestEntryTime = DateTime.MinValue
                };
            }
        }

        #region IJsonExportable Members

        /// <summary>
        /// The context argument is ignored. All output comes from the Privitix serializer writing
        /// into Jayrock's writer.
        /// </summary>
        public void Export(ExportContext context, Jayrock.Json.JsonWriter writer)
        {
            Privitix.Serialization.Json.Serialize(this, writer);
        }

        #endregion
    }
}
