using System;
using System.Net.Sockets;
using System.Threading;
using Privitix.Geo;
using Privitix.Nmea;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class WelmeRelProtocolTests
	{
		public WelmeRelProtocolTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// A client logs in over the server's own protocol on TCP 30175 ($FRLIN, answered by $FRSES) and sends a
		/// position ($FRPOS); the position is stored as the user's latest position and in his track.
		/// </summary>
		[Fact]
		public void LoggedInClientsPositionIsStored()
		{
			GateUser user = DeviceUser.User;
			DeviceUser.Reset();
			DateTime dtUtc = DateTime.UtcNow;
			using (TcpClient client = new TcpClient("127.0.0.1", 30175))
			{
				NetworkStream stream = client.GetStream();
				stream.ReadTimeout = 20000;
				Send(stream, new FRLIN(null, DeviceUser.USERNAME, DeviceUser.PASSWORD));
				Assert.True(FRSES.IsFRSES(Receive(stream)));
				Send(stream, new FRPOS(new Position(18.0686, 59.3293, 25), new Velocity(10, 90), dtUtc, DeviceUser.USERNAME));

				// The track point (coordinates stored in 1e-7 degrees) and the user's latest position.
				string strTrackSql = "SELECT COUNT(*) FROM track_data_v6 d JOIN track_info i ON i.track_info_id = d.track_info_id WHERE i.owner_id = " +
					user.ID + " AND ROUND(d.latitude / 10000000, 4) = 59.3293 AND ROUND(d.longitude / 10000000, 4) = 18.0686";
				for (int i = 0; i < 60 && Convert.ToInt64(GatewayFixture.Scalar(strTrackSql)) == 0; i++)
				{
					Thread.Sleep(500);
				}
				Assert.Equal(1L, Convert.ToInt64(GatewayFixture.Scalar(strTrackSql)));
				Assert.Equal(59.3293, Convert.ToDouble(GatewayFixture.Scalar("SELECT ROUND(latitude, 4) FROM gate_user WHERE user_id = " + user.ID)));
			}
		}

		private static void Send(NetworkStream stream, NmeaBase sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}

		private static Sentence Receive(NetworkStream stream)
		{
			Parser parser = new Parser();
			byte[] arrBuffer = new byte[1024];
			Sentence sentence;
			while ((sentence = parser.NextSentence()) == null)
			{
				int iRead = stream.Read(arrBuffer, 0, arrBuffer.Length);
				Assert.True(iRead > 0, "The server closed the connection");
				parser.Write(arrBuffer, 0, iRead);
			}
			return sentence;
		}
	}
}
