/*
 * Handles protocol 0x94 reports, picking fields by the subtype byte at offset 5. On success it
 * always sets an empty track point at (0,0) with the minimum date and no velocity.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGT06Report94 : ConcoxGTBase
	{

		public ConcoxGT06Report94(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport94(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x94 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				// Subtypes other than 0x00 and 0x05 add no status.
				switch (package.Data[5])
				{
					case 0x00:
						// The value is in hundredths of a volt, so raw 1200 gives 12.0.
						AddStatus("ExternalPowerVoltage", ConcoxParser.ParseUInt16(package.Data, 6) / 100.0);
						break;
					case 0x05: // Door Triggering Protocol
						AddStatus("DoorTriggeringStatus", ((package.Data[6] & 0x02) == 0) ? false : true); // 0: Not triggered 1: Triggered
						AddStatus("DoorStatus", ((package.Data[6] & 0x01) == 0) ? false : true); // 0: Open 1: Close
						break;
				}

				SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(0.0, 0.0), null, DateTime.MinValue, false));
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
