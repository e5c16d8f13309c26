/*
 * Builds a "_SendMessage" command from a track point in one of two layouts. The IMEI constructor
 * writes the point as inline parameters (position, velocity, UTC date and time, validity), and
 * bInline decides how later message records are added. The recorder constructors write a recorder
 * ID and validity flag, then an FRPOS sentence. They also keep a namespace that every
 * AddMessageRecord overload puts on its FRVAL.
 */
using System;
using Privitix.Geo;

namespace Privitix.Nmea.Command
{
    public class SendMessage : FRCMD {
        /// <summary>
        /// Set only by the recorder constructors. It stays null for the IMEI constructor.
        /// </summary>
        private string m_strNamespace = null;
        /// <summary>
        /// Chooses whether records become "name=value" parameters or FRVAL sentences, and empties
        /// ParamTypeField when true.
        /// </summary>
        private bool m_bInline = false;

        /// <summary>
        /// This constructor reads tp without a null check, so tp must be non-null here.
        /// </summary>
        public SendMessage(TrackPoint tp, string strIMEI, bool bInline) : base(strIMEI, "_SendMessage", ParameterType.Inline) {
            m_bInline = bInline;

            // Position
            if(tp.Position != null) {
                // Five position parameters follow: latitude, hemisphere, longitude, hemisphere,
                // altitude. The hemisphere comes from the sign; for example, latitude -33.9 gives
                // "S" and 0 gives "N".
                this.AddParameter(SentenceBuilder.BuildNmeaCoordinate(tp.Position.Latitude));
                this.AddParameter(tp.Position.Latitude < 0 ? "S" : "N");
                this.AddParameter(SentenceBuilder.BuildNmeaCoordinate(tp.Position.Longitude));
                this.AddParameter(tp.Position.Longitude < 0 ? "W" : "E");
                this.AddParameter(SentenceBuilder.BuildNmeaDouble(tp.Position.Altitude, 0, 1));
            }
            else {
                // Five empty fields keep the parameter count fixed, so velocity, UTC and validity
                // stay at the same positions.
                this.AddParameter("");
                this.AddParameter("");
                this.AddParameter("");
                this.AddParameter("");
                this.AddParameter("");
            }

            // Velocity
            if(tp.Velocity != null) {
                // Ground speed is converted to knots before formatting, followed by the heading.
                this.AddParameter(SentenceBuilder.BuildNmeaDouble(tp.Velocity.GroundSpeedWithUnit(SpeedUnits.Knots), 0, 2));
                this.AddParameter(SentenceBuilder.BuildNmeaDouble(tp.Velocity.Heading, 0, 1));
            }
            else {
                // Two blanks stand in for speed and heading, keeping later positions fixed.
                this.AddParameter("");
                this.AddParameter("");
            }

            // UTC
            this.AddParameter(SentenceBuilder.BuildNmeaDate(tp.UTC));
            // UTC is written as two parameters, the date first and then the time.
            this.AddParameter(SentenceBuilder.BuildNmeaTime(tp.UTC));

            // Valid
            this.AddParameter(SentenceBuilder.BuildNmeaBool(tp.Valid));
        }

        /// <summary>
        /// Passing 0 selects the (TrackPoint, string, int) recorder constructor, not the inline
        /// IMEI one, so this gives recorder ID 0 and a null namespace.
        /// </summary>
        public SendMessage(TrackPoint tp) : this(tp, null, 0) {}

        public SendMessage(TrackPoint tp, string strNameSpace) : this(tp, strNameSpace, 0) {}

        /// <summary>
        /// A null tp is allowed here. Validity becomes false and no FRPOS sentence is added.
        /// </summary>
        public SendMessage(TrackPoint tp, string strNameSpace, int iTrackRecorderID) : base(null, "_SendMessage"){
            // Track Recorder ID
            AddParameter(iTrackRecorderID);

            // Valid position
            AddParameter(tp != null ? tp.Valid : false);

            // Namepsace
            this.m_strNamespace = strNameSpace;

            // TrackPoint
            if(tp != null) {
                FRPOS frpos = new FRPOS(tp, null);
                AddSentence(frpos.ToSentence());
            }
        }

        #region AddMessageRecord followed by FRVAL
        /// <summary>
        /// The typed overloads turn the value into a field string, using FRVAL.ToField where
        /// needed. They then hand the result to AddMessageRecord(FRVAL).
        /// </summary>
        public void AddMessageRecord(string strName, string strValue) {
            FRVAL frval = new FRVAL(strName, strValue, null, m_strNamespace);
            AddMessageRecord(frval);
        }

        public void AddMessageRecord(string strName, bool bValue) {
            FRVAL frval = new FRVAL(strName, FRVAL.ToField(bValue), null, m_strNamespace);
            AddMessageRecord(frval);
        }

        public void AddMessageRecord(string strName, int iValue) {
            FRVAL frval = new FRVAL(strName, FRVAL.ToField(iValue), null, m_strNamespace);
            AddMessageRecord(frval);
        }

        public void AddMessageRecord(string strName, double dblValue, int iDecimals) {
            FRVAL frval = new FRVAL(strName, FRVAL.ToField(dblValue, iDecimals), null, m_strNamespace);
            AddMessageRecord(frval);
        }

        public void AddMessageRecord(string strName, DateTime dtUTC) {
            FRVAL frval = new FRVAL(strName, FRVAL.ToField(dtUTC), null, m_strNamespace);
            AddMessageRecord(frval);
        }

        /// <summary>
        /// In inline mode a record named "Speed" with value "12" becomes the parameter "Speed=12".
        /// Otherwise the FRVAL is added as its own sentence.
        /// </summary>
        public void AddMessageRecord(FRVAL frval) {
            // Append if inline
            if (m_bInline) { 
                this.AddParameter(string.Format("{0}={1}", frval.Name, frval.Value));
                
                // Append sentence otherwise
            } else {
                this.AddSentence(frval.ToSentence());                  
            }
        }
        #endregion

        /// <summary>
        /// Inline commands send an empty param-type field.
        /// </summary>
        protected override string ParamTypeField {
            get {return this.m_bInline ? "" : base.ParamTypeField;}
        }
    }
}
