using System;
using System.Net.Sockets;
using System.Threading;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.VehicleTracker;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// What the driver tests of Fendavo, ATrack, Renmelio, Concox, Enfora and Falcom share:
	/// a device of a definition registered with its ID for the device user, as
	/// the admin pages add one (AddOrUpdateDeviceCmdExe, with the application's mapper of that definition from
	/// UserFacade.GetDeviceMappers) after the user's flags are set off and his last point at rest (DeviceUser.Reset), and
	/// the stored track point and message fields read back.
	/// </summary>
	internal static class AdminPageDevices
	{
		public static Device Register(string strIMEI, Guid guidDeviceDefinition)
		{
			DeviceUser.Reset();
			DeviceDefinition devDef = new DeviceDefinitionReader().GetByGuid(guidDeviceDefinition);
			Device dev = new Device();
			dev.DeviceOwnerID = DeviceUser.User.ID;
			dev.DeviceName = devDef.Name + " " + strIMEI;
			dev.IMEI = strIMEI;
			dev.ProtocolID = devDef.ProtocolIDWrapper;
			dev.DeviceDefinitionID = devDef.ID;
			VehicleTrackerApplication app = new VehicleTrackerApplication();
			app.LoadByID(DeviceUser.Application.ID);
			foreach (DeviceDefinitionMapper mapper in app.FieldDictionaries)
			{
				if (mapper.DeviceDefinitionId == devDef.ID)
				{
					dev.DeviceMessageMapperID = mapper.ID;
				}
			}
			dev.Update();
			return dev;
		}

		/// <summary>The point of the device user's track at these coordinates (rounded to 4 decimals), as "track_info_id,sequence_num".</summary>
		public static string WaitForTrackPoint(double dLatitude, double dLongitude)
		{
			string strSql = string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"SELECT CONCAT(d.track_info_id, ',', d.sequence_num) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id " +
				"WHERE i.owner_id = {0} AND ROUND(d.latitude / 10000000, 4) = {1} AND ROUND(d.longitude / 10000000, 4) = {2}",
				DeviceUser.User.ID, Math.Round(dLatitude, 4), Math.Round(dLongitude, 4));
			return WaitFor(strSql) as string;
		}

		/// <summary>A value of the stored track point (an SQL expression over its track_data_v6 row).</summary>
		public static string TrackPointValue(string strTrackPoint, string strExpression)
		{
			string[] arrKey = strTrackPoint.Split(',');
			return Convert.ToString(GatewayFixture.Scalar(string.Format("SELECT {0} FROM track_data_v6 WHERE track_info_id = {1} AND sequence_num = {2}",
				strExpression, arrKey[0], arrKey[1])), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>The stored value of a message field of the namespace at that track point (data_bool, data_double or data_text).</summary>
		public static object Field(string strTrackPoint, string strNamespace, string strField)
		{
			string[] arrKey = strTrackPoint.Split(',');
			return GatewayFixture.Scalar(string.Format("SELECT COALESCE(r.data_bool, r.data_double, r.data_text) FROM gate_message_record_v6 r " +
				"JOIN msg_field f ON f.msg_field_id = r.msg_field_id JOIN msg_namespace n ON n.msg_ns_id = f.msg_ns_id " +
				"WHERE r.track_info_id = {0} AND r.sequence_num = {1} AND n.name = '{2}' AND f.name = '{3}'", arrKey[0], arrKey[1], strNamespace, strField));
		}

		/// <summary>
		/// The device fields of an installed definition (by its GUID) in the namespace, and how many of them its
		/// default mapper maps to the server's field of the given name: "fields mapped".
		/// </summary>
		public static string InstalledDefinition(Guid guid, string strNamespace, string strOutField)
		{
			return Convert.ToString(GatewayFixture.Scalar(string.Format("SELECT CONCAT(COUNT(DISTINCT df.msg_field_id), ' ', COUNT(DISTINCT e.entry_id)) " +
				"FROM device_def d JOIN msg_namespace n ON n.msg_ns_id = d.msg_ns_id JOIN device_def_field df ON df.dev_def_id = d.dev_def_id " +
				"LEFT JOIN (msg_field_dictionary_entry e JOIN msg_field fo ON fo.msg_field_id = e.out_msg_field_id AND fo.name = '{2}') " +
				"ON e.msg_field_dict_id = d.template_msg_field_dict_id AND e.in_msg_field_id = df.msg_field_id " +
				"WHERE d.guid = '{0}' AND n.name = '{1}' AND n.protocol_id = '{1}'", guid, strNamespace, strOutField)));
		}

		/// <summary>Polls the query with short waits until it gives a value (at most 20 s); null if it never does.</summary>
		public static object WaitFor(string strSql)
		{
			object oValue = null;
			for (int i = 0; i < 200; i++)
			{
				oValue = GatewayFixture.Scalar(strSql);
				if (oValue != null && oValue != DBNull.Value)
				{
					return oValue;
				}
				Thread.Sleep(100);
			}
			return null;
		}

		/// <summary>
		/// Moves a listener (by its type) to another port as SiteAdmin's listeners page does: stop, update, start.
		/// </summary>
		public static void MoveListener(string strTypeName, int iPort)
		{
			int iListenerID = Convert.ToInt32(GatewayFixture.Scalar("SELECT l.listener_id FROM listener l JOIN loadable_type t ON t.type_id = l.type_id WHERE t.type_name = '" + strTypeName + "'"));
			GateApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
			if (Convert.ToInt32(GatewayFixture.Scalar("SELECT server_port FROM listener WHERE listener_id = " + iListenerID)) != iPort)
			{
				app.UnregisterListener(iListenerID);
				app.UpdateListener(new WelmeRel.Online.Net.NmeaListenerBag(iListenerID, false, null, iPort, 0, null));
			}
			app.RegisterListener(iListenerID);
		}

		/// <summary>
		/// Sends a command to the device over the server's own protocol as the web parts do (CommandFacade.Send: a
		/// TemplateCmdBuilder routed to the device, on the trusted local connection of WelmeRelClientTrust, as the
		/// device user in the application); returns the server's answer.
		/// </summary>
		public static Privitix.Nmea.Command.GenericCmd SendCommand(Device dev, string strCommand)
		{
			WelmeRel.Client.WelmeRelClientCmd client = new WelmeRel.Client.WelmeRelClientCmd("127.0.0.1", 30175);
			client.Connect("TRUST", DeviceUser.USERNAME, null, DeviceUser.Application.ID);
			try
			{
				return client.CmdToServer(new Privitix.Nmea.Command.TemplateCmdBuilder(strCommand,
					new Privitix.Nmea.ROUTE("device", dev.ID.ToString(), null, DeviceUser.Application.ID)));
			}
			finally
			{
				client.Disconnect();
			}
		}

		public static void Send(NetworkStream stream, byte[] arrData)
		{
			stream.Write(arrData, 0, arrData.Length);
		}

		public static byte[] Receive(NetworkStream stream, int iLength)
		{
			byte[] arrData = new byte[iLength];
			int iRead = 0;
			while (iRead < iLength)
			{
				int i = stream.Read(arrData, iRead, iLength - iRead);
				Assert.True(i > 0, "The server closed the connection");
				iRead += i;
			}
			return arrData;
		}

		public static void AssertFailedLogin(string strProtocol, string strID)
		{
			Assert.NotNull(WaitFor(string.Format("SELECT failed_login_id FROM failed_login WHERE protocol_string_id = '{0}' AND username = '{1}'", strProtocol, strID)));
		}
	}
}
