using System;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Parses protocol 0x11 reports, which carry only the cell tower (from byte 4) and no fix.
	/// </summary>
	public class ConcoxGT06Report11 : ConcoxGTBase
	{

		public ConcoxGT06Report11(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport11(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x11 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;
				int startIndex = 4;

				// Base station information
				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, startIndex));
				startIndex += 2;
				AddStatus("MNC", (double)buffer[startIndex]);
				startIndex += 1;
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, startIndex));
				startIndex += 2;
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, startIndex));

				// No fix: a zero position with DateTime.MinValue, as for the other reports without GPS.
				SetTrackPoint(new Privitix.Geo.TrackPoint(new Privitix.Geo.Position(0.0, 0.0), null, DateTime.MinValue, false));
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
