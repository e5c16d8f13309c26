using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Privitix.Geo;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Reply of the FMS gateway on the device's serial port to the "$PINVQ,999" query, passed on
	/// in a transparent transmission. It is one NMEA-style sentence, "$PINVR," and the values in
	/// the order of the MVT600 OBD fields: speed (km/h), total fuel used (l), fuel level (%),
	/// engine RPM, total engine hours, total distance (km), accelerator pedal position (%), axle
	/// weights 1 to 4, overspeed (0/1), tachograph performance, tachograph speed (km/h), engine
	/// coolant temperature (C), vehicle identification and trouble codes 1 to 4, then
	/// "*hh" and CR LF. Empty fields are left out of the status.
	/// </summary>
	public class FMSGatewayResponse
	{
		private static readonly string[] m_arrNumericFields = new string[]
		{
			"OBD_Speed", "OBD_TotalFuelUsed", "OBD_FuelLevel", "OBD_EngineRPM", "OBD_TotalEngineHours",
			"OBD_TotalDistance", "OBD_AcceleratorPedalPos", "OBD_AxleWeight1", "OBD_AxleWeight2",
			"OBD_AxleWeight3", "OBD_AxleWeight4", "OBD_Overspeed", "OBD_TachoPerformance",
			"OBD_TachoSpeed", "OBD_EngineCoolantTemp"
		};

		private static readonly string[] m_arrTextFields = new string[]
		{
			"OBD_VehicleIdentification", "OBD_DTC1", "OBD_DTC2", "OBD_DTC3", "OBD_DTC4"
		};

		private Dictionary<string, object> m_dicStatus = new Dictionary<string, object>();

		public FMSGatewayResponse(byte[] arrPayload)
		{
			string strData = Encoding.ASCII.GetString(arrPayload);
			int iStart = strData.IndexOf("$PINVR,", StringComparison.Ordinal);
			if (iStart == -1)
				throw new FormatException(string.Format("Not an FMS gateway response {0}", strData));

			int iEnd = strData.IndexOf('*', iStart);
			string[] arrFields = strData.Substring(iStart, (iEnd == -1 ? strData.Length : iEnd) - iStart).TrimEnd('\r', '\n').Split(',');

			try
			{
				for (int i = 0; i < m_arrNumericFields.Length && i + 1 < arrFields.Length; i++)
				{
					string strField = arrFields[i + 1];
					if (string.IsNullOrEmpty(strField))
						continue;

					string strName = m_arrNumericFields[i];
					double dValue = double.Parse(strField, NumberStyles.Float, NumberFormatInfo.InvariantInfo);
					switch (strName)
					{
						case "OBD_Speed":
						case "OBD_TachoSpeed":
							m_dicStatus[strName] = dValue / SpeedUnits.Kph;
							break;
						case "OBD_TotalDistance":
							m_dicStatus[strName] = dValue * 1000;
							break;
						case "OBD_Overspeed":
							m_dicStatus[strName] = dValue != 0;
							break;
						default:
							m_dicStatus[strName] = dValue;
							break;
					}
				}

				for (int i = 0; i < m_arrTextFields.Length && i + 1 + m_arrNumericFields.Length < arrFields.Length; i++)
				{
					string strField = arrFields[i + 1 + m_arrNumericFields.Length];
					if (!string.IsNullOrEmpty(strField))
						m_dicStatus[m_arrTextFields[i]] = strField;
				}
			}
			catch (Exception e)
			{
				throw new FormatException(string.Format("Could not parse FMS gateway response {0}", strData), e);
			}
		}

		public Dictionary<string, object> GetStatus()
		{
			return m_dicStatus;
		}
	}
}
