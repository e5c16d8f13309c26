/*
 * Decodes protocol 0x12 reports: a GPS block first, then ignition state, cell tower identity and
 * an odometer, each stored as a named status. Any exception, including an index past the end of
 * the buffer, surfaces as a FormatException that wraps it.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGT06Report12 : ConcoxGTBase
	{

		public ConcoxGT06Report12(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport12(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x12 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				// Parse GPS info
				int nGpsLength = ParseGpsInfo(package);
				// The GPS block length returned by ParseGpsInfo shifts every later field; tower
				// data starts ten bytes past that length.
				int nStart = 10 + nGpsLength;

				// ACC Perspective
				bool bIgnitionValidation = (((buffer[nStart - 2] >> 6) & 0x03) == 0x00) ? false : true;
				if (bIgnitionValidation == true)
				{
					AddStatus("ACC", (((buffer[nStart - 2] >> 7) & 0x01) == 0x00) ? false : true);
				}

				// Base station information
				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, nStart));
				nStart += 2;
				AddStatus("MNC", (double)buffer[nStart++]);
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, nStart));
				nStart += 2;
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, nStart));
				nStart += 3;

				// Mileage
				AddStatus("Odometer", (double)ConcoxParser.ParseInt32(buffer, nStart) * 1000);
				nStart += 4;
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
