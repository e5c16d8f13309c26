/*
 * Parses protocol 0x26 reports with the same layout as ConcoxGT06Report16, but also reads the GPS
 * tracking bit and adds a Normal status for alarm code 0. The GPS block, a tower block with its
 * own length byte, the status byte, power and GSM levels, and an optional trailing alarm byte are
 * read in order, each storing named statuses.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGTReport26 : ConcoxGTBase
	{

		public ConcoxGTReport26(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport26(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x26 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;

				// Parse GPS info
				ParseGpsInfo(package);
				int nStart = 10;
				// The tower block follows byte 10 by that byte's high nibble; for example, 0xC5
				// puts it at 22.
				int nTimesOfUpdateSupple = buffer[10] >> 4;
				nStart += nTimesOfUpdateSupple;


				// Other information of mobile device status
				int nLengthBaseStation = buffer[nStart];

				// Base station information
				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, nStart + 1));
				AddStatus("MNC", (double)buffer[nStart + 3]);
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, nStart + 4));
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, nStart + 6));
				// The length byte at the block start moves past the block whatever its size. MCC,
				// MNC, LAC and CellID sit at offsets 1, 3, 4 and 6 inside it.
				nStart += nLengthBaseStation;

				// Device alarm data packet
				int info = buffer[nStart++];
				AddStatus("Fortified", ((info & 0x01) == 0) ? false : true);
				AddStatus("Ignition", ((info & 0x02) == 0) ? false : true);
				AddStatus("Charged", ((info & 0x04) == 0) ? false : true);
				AddStatus("GpsTrackingOn", ((info & 0x40) == 0) ? false : true);
				AddStatus("Electricity", ((info & 0x80) == 0) ? false : true);

				// Example: info 0x4A gives Ignition, GpsTrackingOn and code 1, which is Vibration.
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

				AddStatus("PowerLevel", (double)buffer[nStart++]);
				AddStatus("GsmSignal", (double)buffer[nStart++]);

				// Alarm Data Packet
				if ((nStart + 8) <= buffer.Length)
				{
					// The trailing alarm byte is read only when at least eight bytes are left, and
					// it numbers its codes differently from the status byte.
					int nAlarm = buffer[nStart];
					if (nAlarm == 0x01) AddStatus("SOS", true);
					if (nAlarm == 0x02) AddStatus("CutOff", true);
					if (nAlarm == 0x03) AddStatus("Vibration", true);
					if (nAlarm == 0x04) AddStatus("GeofenceEnter", true);
					if (nAlarm == 0x05) AddStatus("GeofenceExit", true);
					nStart++;
				}
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
