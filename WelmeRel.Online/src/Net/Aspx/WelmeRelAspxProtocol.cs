/*
 * Reads a device report from the query string. Credentials come from imei, username and pw. A
 * track point is built from position, altitude, speed, heading, status, date and time, and several
 * of these fields also accept a short alias. A missing numeric field becomes 0. A missing or
 * unparsable date or time falls back to the current UTC value. The track point is wrapped in a
 * SendMessage, and every query parameter that is not a known field is attached to it as a message
 * record.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using Privitix.Geo;
using NLog;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Configuration;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Aspx
{
    public class WelmeRelAspxProtocol : AspxProtocol
    {
        #region field names
        private const string FIELD_IMEI = "imei";
        private const string FIELD_USERNAME = "username";
        private const string FIELD_PASSWORD = "pw";
        private const string FIELD_LONGITUDE = "longitude";
        private const string FIELD_LONGITUDE2 = "lon";
        private const string FIELD_LATITUDE = "latitude";
        private const string FIELD_LATITUDE2 = "lat";
        private const string FIELD_STATUS = "valid";
        private const string FIELD_STATUS2 = "status";
        private const string FIELD_ALTITUDE = "altitude";
        private const string FIELD_ALTITUDE2 = "alt";
        private const string FIELD_SPEED = "speed";
        private const string FIELD_HEADING = "heading";
        private const string FIELD_HEADING2 = "course";
        private const string FIELD_DATE = "date";
        private const string FIELD_TIME = "time";
        #endregion

        public WelmeRelAspxProtocol(NmeaConnection nmeaConn) : base(nmeaConn)
        {
        }

		protected override string ParseIMEI(HttpRequest request)
		{
			return request.QueryString[FIELD_IMEI];
		}

		protected override string ParseUsername(HttpRequest request)
		{
			return request.QueryString[FIELD_USERNAME];
		}

		protected override string ParsePassword(HttpRequest request)
		{
			// The pw value goes through FRLIN.InvertString before it is used as the password.
			return FRLIN.InvertString(request.QueryString[FIELD_PASSWORD]);
		}

		protected override SendMessage ParseGateMessage(HttpRequest request)
		{
			string longitudeStr = request.QueryString[FIELD_LONGITUDE];
			if(longitudeStr == null)
				longitudeStr = request.QueryString[FIELD_LONGITUDE2];
			string latitudeStr = request.QueryString[FIELD_LATITUDE];
			if(latitudeStr == null)
				latitudeStr = request.QueryString[FIELD_LATITUDE2];
			string altitudeStr = request.QueryString[FIELD_ALTITUDE];
			if(altitudeStr == null)
				altitudeStr = request.QueryString[FIELD_ALTITUDE2];
			string speedStr = request.QueryString[FIELD_SPEED];
			string headingStr = request.QueryString[FIELD_HEADING];
			if(headingStr == null)
				headingStr = request.QueryString[FIELD_HEADING2];
			string dateStr = request.QueryString[FIELD_DATE];
			string timeStr = request.QueryString[FIELD_TIME];

			string validStr = request.QueryString[FIELD_STATUS];
			string alternateValid = request.QueryString[FIELD_STATUS2];
			// valid takes priority, and status is used only when valid is absent. Any status other
			// than "A", for example "V", maps to "0".
			if(validStr == null && alternateValid != null)
			{
				//convert "A" and "V" to "1" and "0"
				validStr = alternateValid == "A" ? "1" : "0";
			}

			double lon = longitudeStr == null ? 0 : Parser.ParseNmeaDouble(longitudeStr);
			double lat = latitudeStr == null ? 0 : Parser.ParseNmeaDouble(latitudeStr);
			double alt = altitudeStr == null ? 0 : Parser.ParseNmeaDouble(altitudeStr);
			double speed = speedStr == null ? 0 : Parser.ParseNmeaDouble(speedStr);
			double heading = headingStr == null ? 0 : Parser.ParseNmeaDouble(headingStr);
			// A report with no validity field at all counts as valid. When a value is present,
			// only "1" counts as valid.
			bool valid = validStr == null || validStr == "1";

			Position pos = new Position(lon, lat, alt);
			// Speed is always interpreted as knots.
			Velocity vel = new Velocity(speed, heading, SpeedUnits.Knots);
			DateTime pointTime = DateTime.MinValue;
			// Only a date of exactly six characters goes through the NMEA date parser. Any other
			// length, such as an eight-character yyyyMMdd value, takes the else branch.
			if(dateStr != null && dateStr.Length == 6)
			{
				//parse date in format ddmmyy
				pointTime = Parser.ParseNmeaDateTime(dateStr, timeStr);
			}
			else
			{
				// Date and time of day fall back to UtcNow independently. A bad date with a good
				// time keeps today's date and the sent time.
				DateTime pointDate = DateTime.UtcNow;
				if(dateStr != null)
				{
					dateStr = dateStr.Trim();
					try
					{
						pointDate = DateTime.ParseExact(dateStr, "yyyyMMdd", null);
					}
					catch(Exception)
					{
					}
				}

				DateTime pointClock = DateTime.UtcNow;
				if(timeStr != null)
				{
					try
					{
						timeStr = timeStr.Trim();
						// The date argument here is fixed. Only the hour, minute, second and
						// millisecond of the result are used below.
						pointClock = Parser.ParseNmeaDateTime("010101",timeStr);
					}
					catch(Exception)
					{
					}
				}
				//create resulting date/time
				pointTime = new DateTime(pointDate.Year, pointDate.Month, pointDate.Day, pointClock.Hour, pointClock.Minute, pointClock.Second, pointClock.Millisecond, DateTimeKind.Utc);
			}

			TrackPoint tP = new TrackPoint(pos, vel, pointTime, valid);

			SendMessage sendMsg = new SendMessage(tP, "WelmeRelDevice");
			//add the remaining query string parameters as message records.
			foreach(string key in request.QueryString.Keys)
			{
				switch(key.ToLower())
				{
					case FIELD_IMEI:
					case FIELD_USERNAME:
					case FIELD_PASSWORD:
					case FIELD_LONGITUDE:
					case FIELD_LATITUDE:
					case FIELD_ALTITUDE:
					case FIELD_SPEED:
					case FIELD_HEADING:
					case FIELD_DATE:
					case FIELD_TIME:
					case FIELD_STATUS:
					case FIELD_LATITUDE2:
					case FIELD_LONGITUDE2:
					case FIELD_STATUS2:
					case FIELD_ALTITUDE2:
					case FIELD_HEADING2:
						break;
					default:
						// The record keeps the key exactly as sent, with its original case.
						sendMsg.AddMessageRecord(key, request.QueryString[key]);
						break;
				}
			}
			return sendMsg;
		}

		public override string StringID
		{
			get{return "WelmeRel";}
		}
	}
}
