using System;
using System.Configuration;
using System.Data.Odbc;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Privitix.Nmea;
using WelmeRel.Client;
using Privitix.Message;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.VehicleTracker;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// What the driver tests of Sierra, SelvoVel, CydaTro, Jalterex, BelroVel, VelvoTro and Xexun share:
	/// a device of a definition registered with its ID for the device user, as
	/// the directory's _AddOrUpdateDevice stores one (its definition's protocol, the application's mapper of that
	/// definition) after the user's flags are set off and his last point at rest (DeviceUser.Reset); the stored track
	/// point and its message fields read back; commands queued through the server's own protocol as the web parts send
	/// them (system user, routed to the device); failed logins.
	/// </summary>
	internal static class DirectoryDevices
	{
		public static Device Register(string strDefinitionType, string strIMEI, string strMSISDN = null)
		{
			DeviceUser.Reset();
			int iDefID = Convert.ToInt32(Scalar("SELECT dev_def_id FROM device_def WHERE bo_type = ?", strDefinitionType));
			DeviceDefinition devDef = (DeviceDefinition)Privitix.DAO.BOItem.CreateBoItem("device_def", "dev_def_id", iDefID);
			Device dev = new Device();
			dev.DeviceOwnerID = DeviceUser.User.ID;
			dev.DeviceName = devDef.Name + " " + strIMEI;
			dev.IMEI = strIMEI;
			dev.MSISDN = MSISDN.Parse(strMSISDN);
			dev.ProtocolID = devDef.ProtocolIDWrapper;
			dev.DeviceDefinitionID = iDefID;
			VehicleTrackerApplication app = new VehicleTrackerApplication();
			app.LoadByID(DeviceUser.Application.ID);
			foreach (DeviceDefinitionMapper mapper in app.FieldDictionaries)
			{
				if (mapper.DeviceDefinitionId == iDefID)
				{
					dev.DeviceMessageMapperID = mapper.ID;
				}
			}
			dev.Update();
			return dev;
		}

		/// <summary>
		/// Waits for the device user's track point at the position (4 decimals); "track_info_id:sequence_num". All tests
		/// report for that one user: each test uses positions that no other test reports.
		/// </summary>
		public static string WaitForPosition(double dLat, double dLon)
		{
			object oKey = WaitFor("SELECT CONCAT(d.track_info_id, ':', d.sequence_num) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id " +
				"WHERE i.owner_id = ? AND ROUND(d.latitude / 10000000, 4) = ? AND ROUND(d.longitude / 10000000, 4) = ?",
				DeviceUser.User.ID, Math.Round(dLat, 4), Math.Round(dLon, 4));
			Assert.True(oKey != null, string.Format(CultureInfo.InvariantCulture, "No track point at {0} {1}", dLat, dLon));
			return (string)oKey;
		}

		/// <summary>
		/// Waits for the device's latest position (its device row) at the position (4 decimals). A point that carries no
		/// mapped field is filtered by the track recorder, the device's position is kept all the same.
		/// </summary>
		public static void WaitForDevicePosition(string strIMEI, double dLat, double dLon)
		{
			Assert.NotNull(WaitFor("SELECT device_id FROM device WHERE imei = ? AND ROUND(latitude, 4) = ? AND ROUND(longitude, 4) = ?",
				strIMEI, Math.Round(dLat, 4), Math.Round(dLon, 4)));
		}

		/// <summary>A value of the stored track point: an SQL expression over its track_data_v6 row.</summary>
		public static string PointValue(string strPoint, string strExpression)
		{
			string[] arrKey = strPoint.Split(':');
			return Convert.ToString(Scalar("SELECT " + strExpression + " FROM track_data_v6 WHERE track_info_id = ? AND sequence_num = ?",
				int.Parse(arrKey[0]), int.Parse(arrKey[1])), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The value stored with the track point for the field of the namespace, as text (booleans 0/1). The test devices
		/// share one user, whose mapped fields are stored when they change: Register sets the flags off first.
		/// </summary>
		public static string Field(string strPoint, string strNamespace, string strField)
		{
			string[] arrKey = strPoint.Split(':');
			return Convert.ToString(Scalar("SELECT COALESCE(CAST(r.data_bool AS CHAR), CAST(r.data_double AS CHAR), r.data_text) FROM gate_message_record_v6 r " +
				"JOIN msg_field f ON f.msg_field_id = r.msg_field_id JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id " +
				"WHERE r.track_info_id = ? AND r.sequence_num = ? AND n.name = ? AND f.name = ?", int.Parse(arrKey[0]), int.Parse(arrKey[1]), strNamespace, strField),
				CultureInfo.InvariantCulture);
		}

		public static void WaitForFailedLogin(string strProtocol, string strTransport, string strUsername)
		{
			Assert.NotNull(WaitFor("SELECT failed_login_id FROM failed_login WHERE protocol_string_id = ? AND transport = ? AND username = ?",
				strProtocol, strTransport, strUsername));
		}

		/// <summary>Sends the command to the server as the system user, as the web parts do; it is queued for the routed device.</summary>
		public static void Queue(FRCMD cmd)
		{
			WelmeRelClientCmd client = new WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect(Privitix.Directory.User.SYSTEM_USERNAME, Privitix.Directory.User.SYSTEM_PWD);
			try
			{
				client.CmdToServer(cmd);
			}
			finally
			{
				client.Disconnect();
			}
		}

		/// <summary>Reads until the text holds the expected part; returns all that was read.</summary>
		public static string ReadUntil(NetworkStream stream, string strExpected)
		{
			stream.ReadTimeout = 10000;
			StringBuilder sb = new StringBuilder();
			byte[] arrBuffer = new byte[1024];
			while (sb.ToString().IndexOf(strExpected, StringComparison.Ordinal) < 0)
			{
				int iRead = stream.Read(arrBuffer, 0, arrBuffer.Length);
				Assert.True(iRead > 0, "The server closed the connection after: " + sb);
				sb.Append(Encoding.ASCII.GetString(arrBuffer, 0, iRead));
			}
			return sb.ToString();
		}

		public static byte[] Read(NetworkStream stream, int iLength)
		{
			stream.ReadTimeout = 10000;
			byte[] arrData = new byte[iLength];
			for (int iRead = 0, i; iRead < iLength; iRead += i)
			{
				i = stream.Read(arrData, iRead, iLength - iRead);
				Assert.True(i > 0, "The server closed the connection");
			}
			return arrData;
		}

		public static void Send(NetworkStream stream, string strData)
		{
			byte[] arrData = Encoding.ASCII.GetBytes(strData);
			stream.Write(arrData, 0, arrData.Length);
		}

		/// <summary>An NMEA sentence with its checksum ('*' and two hex digits over what lies between '$' and '*') and CR LF.</summary>
		public static string Nmea(string strBody)
		{
			byte bChecksum = 0;
			for (int i = 1; i < strBody.Length; i++)
			{
				bChecksum ^= (byte)strBody[i];
			}
			return strBody + "*" + bChecksum.ToString("X2") + "\r\n";
		}

		public static object WaitFor(string strSql, params object[] arrArgs)
		{
			object oValue = null;
			for (int i = 0; i < 100 && (oValue = Scalar(strSql, arrArgs)) == null; i++)
			{
				Thread.Sleep(100);
			}
			return oValue;
		}

		public static object Scalar(string strSql, params object[] arrArgs)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			{
				conn.Open();
				using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
				{
					foreach (object oArg in arrArgs)
					{
						cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, oArg);
					}
					object oResult = cmd.ExecuteScalar();
					return oResult == DBNull.Value ? null : oResult;
				}
			}
		}
	}
}
