using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Geo;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Answer of the modem to an AT command (command type CommandResponse); the text after the
	/// header is the answer, e.g. "OK". An answer to AT$OBDDAT gives the OBD-II value asked for
	/// (see AddOBDDAT).
	/// </summary>
	public class EnforaATResponse : EnforaMessage
	{
		private string m_strResponse = null;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaATResponse(byte[] arrData) : base(arrData)
		{
		}

		public static bool IsATResponse(byte[] arrData)
		{
			return arrData != null && arrData.Length > 3 && (CommandType)arrData[0x2] == CommandType.CommandResponse;
		}

		protected override void Parse(byte[] arrData)
		{
			base.Parse(arrData);
			m_strResponse = (arrData.Length > 4) ? EnforaParser.ParseString(arrData, 4, 0).Trim('\0', ' ', '\r', '\n') : string.Empty;
		}

		/// <summary>
		/// Reads the answer to "AT$OBDDAT=1,iPid" (an OBD-II mode 1 request): the reply bytes 41,
		/// PID, A, B in hex. PID 0x42 (control module voltage, (256A+B)/1000 V) gives
		/// "OBDII_BatteryVoltage", PID 0x2F (fuel level, 100A/255 %) gives "OBDII_FuelLevel". With
		/// a value the message gets an empty track point, so the value is routed like a wakeup.
		/// </summary>
		public void AddOBDDAT(int iPid)
		{
			List<int> listBytes = new List<int>();
			foreach (string strToken in m_strResponse.Split(new char[] { ' ', ',', ':', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int iByte;
				if (strToken.Length == 2 && int.TryParse(strToken, NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iByte))
				{
					listBytes.Add(iByte);
				}
			}

			for (int i = 0; i + 2 < listBytes.Count; i++)
			{
				if (listBytes[i] != 0x41 || listBytes[i + 1] != iPid)
					continue;

				bool bAdded = false;
				if (iPid == 0x42 && i + 3 < listBytes.Count)
				{
					AddStatus("OBDII_BatteryVoltage", (256 * listBytes[i + 2] + listBytes[i + 3]) / 1000.0);
					bAdded = true;
				}
				else if (iPid == 0x2F)
				{
					AddStatus("OBDII_FuelLevel", 100.0 * listBytes[i + 2] / 255.0);
					bAdded = true;
				}

				if (bAdded && TrackPoint == null)
				{
					SetTrackPoint(new TrackPoint(new Position(0, 0), null, DateTime.MinValue, false));
				}
				break;
			}
		}

		public override string ToString()
		{
			return string.Format("AT response: {0}", m_strResponse);
		}
	}
}
