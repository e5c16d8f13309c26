using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ionic.Zip;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Notification;
using WelmeRel.Online.Notification.Command.Outgoing;
using WelmeRel.Online.Notification.UserAttribute;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class GeofenceTests
	{
		/// <summary>
		/// The placemarks go in through string.Format at {0}, so the template must have no other
		/// braces.
		/// </summary>
		private const string KML = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><kml xmlns=\"http://www.opengis.net/kml/2.2\"><Document><name>Sites</name>{0}</Document></kml>";
		/// <summary>
		/// The ring is closed by repeating its first point. It covers longitude 18.00 to 18.10 and
		/// latitude 59.30 to 59.36.
		/// </summary>
		private const string DEPOT = "<Placemark><name>Depot</name><description>North gate</description><Polygon><outerBoundaryIs><LinearRing><coordinates>" +
			"18.00,59.30,0 18.10,59.30,0 18.10,59.36,0 18.00,59.36,0 18.00,59.30,0</coordinates></LinearRing></outerBoundaryIs></Polygon></Placemark>";

		public GeofenceTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A KMZ file uploaded to the gateway's geofence import (RPC GeofenceImport, 062) is stored as a polygon
		/// geofence in the tag named in the form; a rule with a geofence expression on that tag fires when a device
		/// drives into it: its user attribute notifier sets the vehicle's attribute and its outgoing command notifier polls
		/// the vehicle's position. A KML without placemarks imports nothing.
		/// </summary>
		[Fact]
		public void ImportedGeofenceIsStoredAndItsExpressionFiresOnEntry()
		{
			int iAppID = DeviceUser.Application.ID;
			GateUser user = DeviceUser.User;
			PrivilegeManager privileges = new PrivilegeManager();
			privileges.EnablePrivilegeForAllApplications(privileges.GetPrivilege("_ImportGeofence"), DeviceUser.Application.BOType);
			string strCookie = new DAOCrypto().EncryptSessionID(new Privitix.Directory.AuthenticationManager().Authenticate(DeviceUser.USERNAME, DeviceUser.PASSWORD, "127.0.0.1", iAppID).ID);

			// A KML file without placemarks imports 0 of 0. The check below expects no tag to be
			// made for Empty.
			Assert.Contains("0 of 0 polygons imported", Upload(Encoding.UTF8.GetBytes(string.Format(KML, "")), "sites.kml", "Empty", strCookie));
			// A non-ASCII tag name ahead of the file must not shift the file's bytes.
			Assert.Contains("0 of 0 polygons imported", Upload(Encoding.UTF8.GetBytes(string.Format(KML, "")), "sites.kml", "T\u00f6mt", strCookie));
			using (MemoryStream kmz = new MemoryStream())
			{
				using (ZipFile zip = new ZipFile())
				{
					// The KMZ is a zip archive holding doc.kml. It is only read out after the
					// ZipFile has saved into the stream.
					zip.AddEntry("doc.kml", string.Format(KML, DEPOT));
					zip.Save(kmz);
				}
				Assert.Contains("1 of 1 polygons imported", Upload(kmz.ToArray(), "sites.kmz", "Depots", strCookie));
			}
			// The geofence takes its name from the placemark.
			Assert.Equal(1L, Convert.ToInt64(GatewayClient.Scalar("SELECT COUNT(*) FROM geofence WHERE geofence_name = ? AND application_id = ?", "Depot", iAppID)));
			Assert.Empty(new GeofenceTagReader().GetByApplicationAndName(iAppID, "Empty"));

			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "At depot";
			rule.ApplicationID = iAppID;
			rule.SupportUI = true;
			GeofenceEventExpression inside = new GeofenceEventExpression();
			// First() throws if the upload made no Depots tag.
			inside.GeofenceTagID = new GeofenceTagReader().GetByApplicationAndName(iAppID, "Depots").First().ID;
			inside.Action = GeofenceAction.Inside;
			rule.Expressions.Add(inside);
			UserAttributeColumnTextNotifier place = new UserAttributeColumnTextNotifier();
			place.ApplicationID = iAppID;
			place.Key = "Place";
			place.StartValue = "Depot";
			place.EndValue = "";
			rule.Notifiers.Add(place);
			OutgoingCmdNotifier poll = new OutgoingCmdNotifier();
			poll.ApplicationID = iAppID;
			poll.Mode = Notifier.NotificationMode.Start;
			poll.RecipiantType = "DEVICE";
			// The command goes to the user's WelmeRel device.
			poll.DeviceID = Convert.ToInt32(GatewayClient.Scalar("SELECT device_id FROM device WHERE owner_id = ? AND protocol_id = ?", user.ID, "WelmeRel"));
			poll.CommandName = "_PollPosition";
			poll.Transport = "tcp";
			rule.Notifiers.Add(poll);
			rule.Update();
			// The application's devices are disconnected after the rule is saved, so the login
			// below opens a new connection.
			GatewayClient.Trusted(new SystemUser(), new DisconnectDeviceCmdBuilder(iAppID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));

			NetworkStream stream;
			using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
			{
				// The first point (longitude 17.90) lies west of the polygon and is 30 s older.
				// The second (18.05, 59.33) lies inside, so this pair is an entry.
				GatewayClient.Send(stream, new FRPOS(new Position(17.90, 59.33), new Velocity(10, 90), DateTime.UtcNow.AddSeconds(-30), DeviceUser.USERNAME).ToSentence());
				GatewayClient.Send(stream, new FRPOS(new Position(18.05, 59.33), new Velocity(10, 90), DateTime.UtcNow, DeviceUser.USERNAME).ToSentence());
				// The entry makes exactly one gate event for this rule and user.
				Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ? AND user_id = ?", rule.ID, user.ID));
				// The outgoing command notifier sends _PollPosition down this device's TCP
				// connection.
				Assert.Equal("_PollPosition", new FRCMD(GatewayClient.Receive(stream)).Command);
				// The reply reuses fields 1 to 9 of a position sentence for the same point.
				Sentence pos = new FRPOS(new Position(18.05, 59.33), new Velocity(0, 0), DateTime.UtcNow, null).ToSentence();
				GatewayClient.Send(stream, new FRRET(null, "_PollPosition", pos[1], pos[2], pos[3], pos[4], pos[5], pos[6], pos[7], pos[8], pos[9], "1").ToSentence());
				// The user attribute notifier has set Place to Depot.
				Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM user_attribute u JOIN attribute a ON a.attribute_id = u.attribute_id WHERE u.user_id = ? AND a.attribute_name = ? AND a.string_value = ?", user.ID, "Place", "Depot"));
			}
		}

		private static string Upload(byte[] arrFile, string strFilename, string strTag, string strCookie)
		{
			// A random boundary keeps the separator from turning up inside the file's bytes.
			string strBoundary = "----g8" + Guid.NewGuid().ToString("N");
			StringBuilder form = new StringBuilder();
			foreach (string[] field in new[] { new[] { "appId", DeviceUser.Application.ID.ToString() }, new[] { "tagName", strTag },
				new[] { "createGlobalDocumentNameTag", "false" }, new[] { "createTagPerPolygon", "false" } })
			{
				form.Append("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"" + field[0] + "\"\r\n\r\n" + field[1] + "\r\n");
			}
			form.Append("--" + strBoundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + strFilename + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + GatewayFixture.HTTP_PUSH_PORT + "/comWelmeRel/rpc/GeofenceImport");
			request.Method = "POST";
			request.ContentType = "multipart/form-data; boundary=" + strBoundary;
			request.Headers.Add("Cookie", "PrivitixSessionID=" + strCookie);
			// The form head and the tail are encoded apart from the file, and the file's bytes are
			// written unchanged. A tag such as "Tömt" takes more bytes than characters, so only
			// byte lengths may be used here.
			byte[] arrHead = Encoding.UTF8.GetBytes(form.ToString());
			// The CRLF ahead of the closing boundary ends the file part.
			byte[] arrTail = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "--\r\n");
			using (Stream body = request.GetRequestStream())
			{
				body.Write(arrHead, 0, arrHead.Length);
				body.Write(arrFile, 0, arrFile.Length);
				body.Write(arrTail, 0, arrTail.Length);
			}
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}
	}
}
