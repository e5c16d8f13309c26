/*
 * Parses protocol 0x2A reports: a GPS block, then a 21-byte phone number field and a language
 * code.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGT230Report2A : ConcoxGTBase
	{

		public ConcoxGT230Report2A(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport2A(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x2A == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				// Parse GPS info
				ParseGpsInfo(package);

				int startIndex = 10;
				// The high nibble of byte 10 gives the offset past it, as in the other GPS
				// reports.
				int timesOfUpdateSupple = buffer[10] >> 4;

				startIndex += timesOfUpdateSupple;
				// Stored as hyphen-separated hex pairs such as "31-32-...", not as decoded text.
				AddStatus("PhoneNumber", BitConverter.ToString(buffer, startIndex, 21));
				startIndex += 21;
				AddStatus("Language", (double)ConcoxParser.ParseUInt16(buffer, startIndex));
				startIndex += 1;
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
