/*
 * Turns a device report into status records. A field of the form $IMEI=value (matched without
 * regard to case) sets the IMEI, and then the whole sentence is fed again as raw bytes to an NMEA
 * parser. Each RMC sentence sets a track point, and it opens a new status unless an $SOS sentence
 * has just opened one. $GPIOP sentences add input, output, analog and voltage values to the
 * current status. Any parse error is rethrown as a FormatException.
 */
using System;

namespace WelmeRel.Falcom
{
	/// <summary>
	/// Falcom Report Class
	/// </summary>
	public class FalcomReport: FalcomBase
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public FalcomReport(FalcomSentence sen): base(sen)
		{
		}

		/// <summary>
		/// Method that indicates if this is a Report or not.
		/// </summary>
		/// <param name="sen"></param>
		/// <returns></returns>
		public static bool IsReport(FalcomSentence sen)
		{
			// Returns true for any sentence, so every sentence is treated as a report.
			return true;
		}

		/// <summary>
		/// Reports are only parsed from a device sentence, never built.
		/// </summary>
		protected override Privitix.Nmea.Sentence BuildSentence()
		{
			throw new NotImplementedException("FalcomReport.BuildSentence() The method or operation is not implemented.");
		}

		/// <summary>
		/// Parse Sentence
		/// </summary>
		/// <param name="sentence"></param>
		protected override void ParseSentence(Privitix.Nmea.Sentence sentence)
		{
			try
			{
				for (int i = 0; i < sentence.FieldCount; i++)
				{
					string field = sentence.GetField(i);

					if (!string.IsNullOrEmpty(field))
					{
						// A field without '=' gives a null value; in "a=b=c" only "b" is kept.
						string[] strField = field.Split('=');
						string strType = strField[0];
						string strValue = strField.Length >= 2 ? strField[1] : null;

						if (string.Compare("$IMEI", strType, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
							SetIMEI(strValue);
					}
				}

				// Parse NMEA sentences in message
				Privitix.Nmea.Parser parser = new Privitix.Nmea.Parser();
				// Sentences that carry no checksum are still returned by the parser.
				parser.ChecksumMandatory = false;
				parser.Write(sentence.ToByteArray());

				Privitix.Nmea.Sentence nmeaSen = null;
				bool statusSet = false;
				while ((nmeaSen = parser.NextSentence()) != null)
				{
					// RMC
					if (Privitix.Nmea.RMC.IsRMC(nmeaSen))
					{
						// An $SOS sentence sets this flag, so the next RMC puts its track point on
						// that SOS status instead of opening another. The flag is then cleared, so
						// later RMCs open new statuses again.
						if (!statusSet)
							NewStatus();
						statusSet = false;
						SetTrackPoint(new Privitix.Nmea.RMC(nmeaSen).TrackPoint);
					}
					else if (nmeaSen.GetCommand() == "$GPIOP" && Status != null)
					{
						// IN
						string strValue = nmeaSen.GetField(1);
						// Field 1 is read as eight characters: the first is ignition, then IN6 to
						// IN0. For example, "10000001" gives Ignition and IN0 true. A shorter
						// field throws, and that ends up as a FormatException.
						AddStatus("Ignition", (strValue.Substring(0, 1) == "1"));
						AddStatus("IN6", (strValue.Substring(1, 1) == "1"));
						AddStatus("IN5", (strValue.Substring(2, 1) == "1"));
						AddStatus("IN4", (strValue.Substring(3, 1) == "1"));
						AddStatus("IN3", (strValue.Substring(4, 1) == "1"));
						AddStatus("IN2", (strValue.Substring(5, 1) == "1"));
						AddStatus("IN1", (strValue.Substring(6, 1) == "1"));
						AddStatus("IN0", (strValue.Substring(7, 1) == "1"));

						// OUT
						strValue = nmeaSen.GetField(2);
						// Only characters 4 to 7 of the output field are read, as OUT3 to OUT0.
						AddStatus("OUT3", (strValue.Substring(4, 1) == "1"));
						AddStatus("OUT2", (strValue.Substring(5, 1) == "1"));
						AddStatus("OUT1", (strValue.Substring(6, 1) == "1"));
						AddStatus("OUT0", (strValue.Substring(7, 1) == "1"));

						double dNum = 0.0;
						// Parsing uses the invariant culture, so "12.5" reads as 12.5. An empty or
						// unparsable field skips that entry and does not fail.
						if (double.TryParse(nmeaSen.GetField(3), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("AnalogInput0", dNum);
						if (double.TryParse(nmeaSen.GetField(4), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("AnalogInput1", dNum);
						if (double.TryParse(nmeaSen.GetField(5), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("AnalogInput2", dNum);
						if (double.TryParse(nmeaSen.GetField(6), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("AnalogInput3", dNum);

						if (double.TryParse(nmeaSen.GetField(7), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("PowerVoltage", dNum);
						if (double.TryParse(nmeaSen.GetField(8), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo, out dNum))
							AddStatus("BatteryVoltage", dNum);
					}
					else if (nmeaSen.GetCommand() == "$SOS")
					{
						NewStatus();
						statusSet = true;
						AddStatus("SOS", true);
					}
				}
			}
			catch(Exception e)
			{
				// The message includes the sentence text, and the original error is kept as the
				// inner exception.
				throw new System.FormatException(string.Format("Cannot parse {0}", sentence), e);
			}
		}
	}
}
