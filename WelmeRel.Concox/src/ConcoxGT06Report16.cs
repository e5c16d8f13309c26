/*
 * Decodes protocol 0x16 reports into statuses: tower identity, a device status byte holding flags
 * and an alarm code, power and GSM levels, and an optional trailing alarm byte. Offsets are walked
 * in order, and each field's position rests on the length bytes read before it.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGT06Report16 : ConcoxGTBase
	{

		public ConcoxGT06Report16(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport16(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x16 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				byte[] buffer = package.Data;
				
				// Parse GPS info
				ParseGpsInfo(package);
				int nStart = 10;
				// The offset to the tower block is the high nibble of byte 10, not the result of
				// ParseGpsInfo. For example, 0xC5 gives 12, so the block starts at 22.
				int nTimesOfUpdateSupple = buffer[10] >> 4;
				nStart += nTimesOfUpdateSupple;
			

				// Other information of mobile device status
				int nLengthBaseStation = buffer[nStart];

				// Base station information
				AddStatus("MCC", (double)ConcoxParser.ParseUInt16(buffer, nStart + 1));
				AddStatus("MNC", (double)buffer[nStart + 3]);
				AddStatus("LAC", (double)ConcoxParser.ParseUInt16(buffer, nStart + 4));
				AddStatus("CellID", (double)ConcoxParser.ParseUInt24(buffer, nStart + 6));
				nStart += nLengthBaseStation;

				// Device alarm data packet
				int info = buffer[nStart++];
				AddStatus("Fortified", ((info & 0x01) == 0) ? false : true);
				AddStatus("Ignition", ((info & 0x02) == 0) ? false : true);
				AddStatus("Charged", ((info & 0x04) == 0) ? false : true);
				AddStatus("Electricity", ((info & 0x80) == 0) ? false : true);

				// Bits 3 to 5 carry the alarm code. For example, info 0x22 sets Ignition and gives
				// code 4, which is SOS; codes 0 and 7 add nothing.
				int alarm = (info >> 3) & 0x07;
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
