/*
 * Parses protocol 0x22 reports: a GPS block, then an eight-byte tower identity and an ignition
 * byte.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGTReport22 : ConcoxGTBase
	{

		public ConcoxGTReport22(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport22(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x22 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				// Parse GPS Info
				int nGpsLength = ParseGpsInfo(package);
				// The length returned by ParseGpsInfo sets the offset. For example, a return of 12
				// puts MCC at 22, CellID at 27 to 29 and the ignition byte at 30.
				int nStartIndex = 10 + nGpsLength;

				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, nStartIndex));
				nStartIndex += 2;
				AddStatus("MNC", (double)buffer[nStartIndex]);
				nStartIndex += 1;
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, nStartIndex));
				nStartIndex += 2;
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, nStartIndex));
				nStartIndex += 3;

				// Only 0x01 counts as on.
				AddStatus("Ignition", (buffer[nStartIndex] == 0x01));
				nStartIndex++;
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
