using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A position SMS of a TZ-AVL device: either a text report as sent over GPRS (see BelroVelReport), a $GPRMC
	/// sentence, or a text with "Lat:" and "Lon:" in decimal degrees. Without a position TrackPoint is null.
	/// </summary>
	public class BelroVelSmsReport
	{
		/// <summary>
		/// Matches e.g. "Lat: 12.34" or "latitude=N 12.34": decimal degrees with an optional sign
		/// and hemisphere letter.
		/// </summary>
		private static readonly Regex s_regexLat = new Regex(@"lat[a-z]*\s*[:=]\s*([NS])?\s*(-?\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		private static readonly Regex s_regexLon = new Regex(@"(lon|lng)[a-z]*\s*[:=]\s*([EW])?\s*(-?\d+(\.\d+)?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private TrackPoint m_trackPoint = null;
		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public BelroVelSmsReport(string strMessage)
		{
			if (string.IsNullOrEmpty(strMessage))
			{
				return;
			}

			// The forms are tried in order: "$$" report, then $GPRMC, then Lat/Lon text. A later
			// form is used only when an earlier one is absent or yields nothing.
			int iReport = strMessage.IndexOf("$$", StringComparison.Ordinal);
			int iRmc = strMessage.IndexOf("$GPRMC", StringComparison.Ordinal);
			if (iReport != -1)
			{
				// Takes the text from "$$" on, trimmed, with CR LF appended.
				BelroVelSentence sentence = new BelroVelSentence(Encoding.ASCII.GetBytes(strMessage.Substring(iReport).Trim() + "\r\n"));
				BelroVelBase report = BelroVelParser.CreateBase(sentence);
				if (report != null)
				{
					m_trackPoint = report.TrackPoint;
					m_dicStatus = report.Status;
					return;
				}
			}

			if (iRmc != -1)
			{
				string strRmc = strMessage.Substring(iRmc);
				int iStar = strRmc.IndexOf('*');
				// The checksum after '*' is cut off without being checked.
				string[] arrRmc = (iStar != -1 ? strRmc.Substring(0, iStar) : strRmc).Split(',');
				if (arrRmc.Length >= 10)
				{
					// RMC fields: 1 time, 2 status, 3/4 latitude, 5/6 longitude, 7 speed in knots,
					// 8 course, 9 date. Position takes longitude first.
					m_trackPoint = new TrackPoint(
						new Position(Parser.ParseNmeaCoordinate(arrRmc[5], arrRmc[6]), Parser.ParseNmeaCoordinate(arrRmc[3], arrRmc[4])),
						new Velocity(Parser.ParseNmeaDouble(arrRmc[7]), Parser.ParseNmeaDouble(arrRmc[8]), SpeedUnits.Knots),
						Parser.ParseNmeaDateTime(arrRmc[9], arrRmc[1]), arrRmc[2] == "A");
					return;
				}
			}

			Match matchLat = s_regexLat.Match(strMessage);
			Match matchLon = s_regexLon.Match(strMessage);
			if (matchLat.Success && matchLon.Success)
			{
				// Group 2 here but group 3 for longitude, because (lon|lng) is the longitude
				// regex's group 1.
				double dLat = double.Parse(matchLat.Groups[2].Value, NumberFormatInfo.InvariantInfo);
				double dLon = double.Parse(matchLon.Groups[3].Value, NumberFormatInfo.InvariantInfo);
				// S or W negates the value: "Lat: S 33.9" gives -33.9.
				if (matchLat.Groups[1].Value.ToUpperInvariant() == "S") dLat = -dLat;
				if (matchLon.Groups[2].Value.ToUpperInvariant() == "W") dLon = -dLon;
				// This form carries no speed or time, so the time is receipt time. A 0,0 position
				// is marked invalid.
				m_trackPoint = new TrackPoint(new Position(dLon, dLat), null, DateTime.UtcNow, !(dLat == 0 && dLon == 0));
			}
		}

		/// <summary>
		/// The position, or null when the message has none
		/// </summary>
		public TrackPoint TrackPoint
		{
			get { return m_trackPoint; }
		}

		public Dictionary<string, object> Status
		{
			get { return m_dicStatus; }
		}
	}
}
