/*
 * Text-sentence parser for the tracker protocol. It builds HoluxSentence objects from written
 * bytes and appends CRLF after every written chunk. It also offers static helpers that turn a
 * timestamp field into a UTC DateTime and an event tag into a HoluxEventType.
 */
using System;
using Privitix.Nmea;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Holux
{
	public class HoluxParser : Privitix.Nmea.Parser
	{
		protected override Privitix.Nmea.Sentence CreateSentence(byte[] arrSentence)
		{
			return new HoluxSentence(arrSentence);
		}

		/// <summary>
		/// Each chunk gets the CRLF end mark appended after it. The returned count covers only the
		/// caller's bytes, not the two added ones.
		/// </summary>
		public override int  Write(byte[] arrData, int iStartIndex, int iLength)
		{
			int iWriteCount = base.Write(arrData, iStartIndex, iLength);
			
			// Add CRLF as end mark.
			byte[] arrEndMark = { 0x0d, 0x0a };
			base.Write(arrEndMark, 0, arrEndMark.Length);

			return iWriteCount;
		}

		/// <summary>
		/// Example: "2009-05-12T08:30:15Z" splits on '-', 'T', ':' and 'Z' into 2009, 05, 12, 08,
		/// 30 and 15, plus a trailing empty entry that is not read, giving a UTC DateTime. Any
		/// failure becomes an NmeaParserException that names the field or "null"; failures include
		/// a null field, too few parts, a non-numeric part or an out-of-range value.
		/// </summary>
		public static DateTime ParseHoluxDateTime(string strField)
		{
			try
			{
				char[] separator = { '-', 'T', ':', 'Z' };
				string[] arrStr = strField.Split(separator);

				return new DateTime(
					int.Parse(arrStr[0]),
					int.Parse(arrStr[1]),
					int.Parse(arrStr[2]),
					int.Parse(arrStr[3]),
					int.Parse(arrStr[4]),
					int.Parse(arrStr[5]),
					DateTimeKind.Utc);
			}
			catch (Exception)
			{
				throw new NmeaParserException("Field - " + (strField == null?"null":strField) + " could not be parsed to Holux UTC DateTime");
			}
		}

		public static HoluxEventType ParseHoluxEventType(string strField)
		{
			HoluxEventType het = HoluxEventType.Unknown;
			
			// Tags are compared case-sensitively. A null or unlisted tag yields Unknown.
			switch (strField)
			{
				case "LB":
					het = HoluxEventType.LowBattery;
					break;
				case "PO":
					het = HoluxEventType.PowerOn;
					break;
				case "PF":
					het = HoluxEventType.PowerOff;
					break;
				case "SO":
					het = HoluxEventType.SystemOff;
					break;
				case "EM":
					het = HoluxEventType.SOS;
					break;
				case "CT":
					het = HoluxEventType.ContinuousTracking;
					break;
				case "GFX":
					het = HoluxEventType.GeofenceExit;
					break;
				case "GFA":
					het = HoluxEventType.GeofenceArrival;
					break;
				case "PARKX":
					het = HoluxEventType.ParkExit;
					break;
				case "PARKA":
					het = HoluxEventType.ParkArrival;
					break;
				case "PR":
					het = HoluxEventType.PositionRequest;
					break;
				case "MSX":
					het = HoluxEventType.MotionSensorWakeUp;
					break;			
				case "TM":
					het = HoluxEventType.TrackMode;
					break;
				case "SR":
					het = HoluxEventType.SystemReset;
					break;
				default:
					het = HoluxEventType.Unknown;
					break;
			}
			return het;
		}	
	}
}
