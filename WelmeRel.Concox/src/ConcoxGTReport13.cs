/*
 * Parses protocol 0x13 status frames, which carry no position. They hold one status byte with
 * flags and an alarm code, then power and GSM levels at bytes 5 and 6, and the parse sets an empty
 * (0,0) track point.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGTReport13 : ConcoxGTBase
	{

		public ConcoxGTReport13(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport13(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x13 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				int startIndex = 4;

				int info = buffer[startIndex++];
				AddStatus("Fortified", ((info & 0x01) == 0) ? false : true);
				AddStatus("Ignition", ((info & 0x02) == 0) ? false : true);
				AddStatus("Charged", ((info & 0x04) == 0) ? false : true);
				AddStatus("GpsTrackingOn", ((info & 0x40) == 0) ? false : true);
				AddStatus("Electricity", ((info & 0x80) == 0) ? false : true);

				// Example: info 0xC6 sets Ignition, Charged, GpsTrackingOn and Electricity and
				// gives code 0, so Normal is added. Code 7 adds no alarm status.
				int alarm = (info >> 3) & 0x07;
				if (alarm == 0x00) AddStatus("Normal", true);
				if (alarm == 0x01) AddStatus("Vibration", true);
				if (alarm == 0x02) AddStatus("CutOff", true);
				if (alarm == 0x03)
				{
					AddStatus("LowPower", true);
					AddStatus("LowBattery", true);
				}
				if (alarm == 0x04) AddStatus("SOS", true);
				if (alarm == 0x05) AddStatus("GeofenceEnter", true);
				if (alarm == 0x06) AddStatus("GeofenceExit", true);

				AddStatus("PowerLevel", (double)buffer[startIndex++]);
				AddStatus("GsmSignal", (double)buffer[startIndex++]);

				SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(0.0, 0.0), null, DateTime.MinValue, false));
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
