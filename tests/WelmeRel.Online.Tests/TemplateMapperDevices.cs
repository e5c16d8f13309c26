using System;
using System.Configuration;
using System.Data.Odbc;
using System.Net.Sockets;
using System.Threading;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Directory;
using Privitix.Nmea;
using WelmeRel.Client;
using WelmeRel.Online.Directory;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// Devices of the driver tests of ZalmeNex, Holux, Megastek, Jalneria, Robustel, Sanav and LanmeRa:
	/// registered as the directory's _AddOrUpdateDevice registers one
	/// (definition from device_def, its protocol ID), owned by the test user, with the definition's mapper made for the
	/// application from its template as SignUp makes it, after the user's flags are set off and his last point at rest
	/// (DeviceUser.Reset); their stored positions and (mapped) fields read back from the track and message record tables;
	/// commands queued through the server's own protocol as the web parts queue them (system user, routed to the device).
	/// </summary>
	internal static class TemplateMapperDevices
	{
		public static Device Register(string strDefinitionType, string strIMEI)
		{
			return Register(strDefinitionType, strIMEI, null);
		}

		/// <summary>
		/// A device with a phone number too: commands to it and its reports go by SMS.
		/// </summary>
		public static Device Register(string strDefinitionType, string strIMEI, string strMSISDN)
		{
			DeviceUser.Reset();
			int iDefID = Convert.ToInt32(Scalar("SELECT dev_def_id FROM device_def WHERE bo_type = ?", strDefinitionType));
			DeviceDefinition devDef = (DeviceDefinition)BOItem.CreateBoItem("device_def", "dev_def_id", iDefID);
			Device dev = new Device();
			dev.DeviceOwnerID = DeviceUser.User.ID;
			dev.DeviceName = strDefinitionType.Substring(strDefinitionType.LastIndexOf('.') + 1) + " " + strIMEI;
			dev.IMEI = strIMEI;
			dev.MSISDN = MSISDN.Parse(strMSISDN);
			dev.ProtocolID = devDef.ProtocolIDWrapper;
			dev.DeviceDefinitionID = iDefID;
			using (AutoTransaction trans = new AutoTransaction())
			{
				dev.DeviceMessageMapperID = devDef.DeviceMessageMapperTemplate.Create(DeviceUser.Application.AdminGroup).ID;
				dev.Update();
				trans.Commit();
			}
			return dev;
		}

		/// <summary>
		/// Waits for the test user's track point at the position (4 decimals) and returns its "track_info_id:sequence_num".
		/// </summary>
		public static string WaitForPosition(double dLat, double dLon)
		{
			string strSql = "SELECT CONCAT(d.track_info_id, ':', d.sequence_num) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id " +
				"WHERE i.owner_id = ? AND ROUND(d.latitude / 10000000, 4) = ? AND ROUND(d.longitude / 10000000, 4) = ?";
			object oKey = null;
			for (int i = 0; i < 100 && (oKey = Scalar(strSql, DeviceUser.User.ID, dLat, dLon)) == null; i++)
			{
				Thread.Sleep(100);
			}
			Assert.True(oKey != null, string.Format("No track point at {0} {1}", dLat, dLon));
			return (string)oKey;
		}

		/// <summary>
		/// Waits for the device's stored last position to be the position (4 decimals); a point without fields to save
		/// may be left out of the owner's track by its recorder's filter, the device keeps it.
		/// </summary>
		public static void WaitForDevicePosition(Device device, double dLat, double dLon)
		{
			string strSql = "SELECT COUNT(*) FROM device WHERE device_id = ? AND ROUND(latitude, 4) = ? AND ROUND(longitude, 4) = ?";
			for (int i = 0; i < 100 && Convert.ToInt64(Scalar(strSql, device.ID, dLat, dLon)) == 0; i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(1L, Convert.ToInt64(Scalar(strSql, device.ID, dLat, dLon)));
		}

		/// <summary>
		/// The value stored with the track point for the field of the namespace (data_double, data_bool or data_text).
		/// </summary>
		public static object Field(string strPointKey, string strNamespace, string strField)
		{
			string[] arrKey = strPointKey.Split(':');
			return Scalar("SELECT COALESCE(CAST(r.data_double AS CHAR), CAST(r.data_bool AS CHAR), r.data_text) FROM gate_message_record_v6 r " +
				"JOIN msg_field f ON f.msg_field_id = r.msg_field_id JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id " +
				"WHERE r.track_info_id = ? AND r.sequence_num = ? AND n.name = ? AND f.name = ?", int.Parse(arrKey[0]), int.Parse(arrKey[1]), strNamespace, strField);
		}

		/// <summary>
		/// Waits for the failed login of the ID on the protocol and transport.
		/// </summary>
		public static void WaitForFailedLogin(string strProtocol, string strTransport, string strUsername)
		{
			string strSql = "SELECT COUNT(*) FROM failed_login WHERE protocol_string_id = ? AND transport = ? AND username = ?";
			for (int i = 0; i < 100 && Convert.ToInt64(Scalar(strSql, strProtocol, strTransport, strUsername)) == 0; i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(1L, Convert.ToInt64(Scalar(strSql, strProtocol, strTransport, strUsername)));
		}

		/// <summary>
		/// Sends the command to the server as the system user, as the web parts do; it is queued for the routed device.
		/// </summary>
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

		/// <summary>
		/// Waits for the device's queued command to be delivered (the device answered it as the command expects).
		/// </summary>
		public static void WaitForCommandDelivered(int iDeviceID, string strCommand)
		{
			string strSql = "SELECT COUNT(*) FROM cmd_queue_item WHERE client_device_id = ? AND gate_command_name = ? AND delivery_status = 2";
			for (int i = 0; i < 100 && Convert.ToInt64(Scalar(strSql, iDeviceID, strCommand)) == 0; i++)
			{
				Thread.Sleep(100);
			}
			Assert.Equal(1L, Convert.ToInt64(Scalar(strSql, iDeviceID, strCommand)));
		}

		/// <summary>
		/// One character a byte, so binary frames read as text come back unchanged.
		/// </summary>
		public static readonly System.Text.Encoding Latin1 = System.Text.Encoding.GetEncoding(28591);

		/// <summary>
		/// Reads from the stream until the text (Latin1) holds the expected part (or the read times out).
		/// </summary>
		public static string ReadUntil(NetworkStream stream, string strExpected)
		{
			stream.ReadTimeout = 10000;
			string strRead = "";
			byte[] arrBuffer = new byte[1024];
			while (!strRead.Contains(strExpected))
			{
				int iRead = stream.Read(arrBuffer, 0, arrBuffer.Length);
				Assert.True(iRead > 0, "The server closed the connection after: " + strRead);
				strRead += Latin1.GetString(arrBuffer, 0, iRead);
			}
			return strRead;
		}

		public static string Checksum(string strSentence)
		{
			byte bChecksum = 0;
			for (int i = 1; i < strSentence.Length; i++)
			{
				bChecksum ^= (byte)strSentence[i];
			}
			return bChecksum.ToString("X2");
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

	/// <summary>
	/// A command routed to a device, built as the program's own command builders build theirs.
	/// </summary>
	internal class DeviceRoutedCmd : FRCMD
	{
		public DeviceRoutedCmd(int iDeviceID, string strTransport, string strCommand, params string[] arrParams)
			: base(null, strCommand, arrParams)
		{
			SetRoute(new ROUTE("device", iDeviceID.ToString(System.Globalization.CultureInfo.InvariantCulture), strTransport));
		}
	}
}
