using System;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Parses protocol 0x28 reports, which carry a date at byte 4, then cell tower data from byte 10
	/// and no GPS fix.
	/// </summary>
	public class ConcoxGT230Report28 : ConcoxGTBase
	{

		public ConcoxGT230Report28(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport28(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x28 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				int startIndex = 10;

				// Base station information
				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, startIndex));
				startIndex += 2;
				AddStatus("MNC", (double)buffer[startIndex]);
				startIndex += 1;
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, startIndex));
				startIndex += 2;
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, startIndex));
				// The index goes up by 1 after a 3-byte field; nothing reads it afterwards.
				startIndex += 1;

				// A zero position with no velocity and DateTime.MinValue is set, because there is
				// no fix.
				SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(0.0, 0.0), null, DateTime.MinValue, false));
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
