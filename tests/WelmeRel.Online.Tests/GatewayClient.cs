using System;
using System.Configuration;
using System.Data.Odbc;
using System.Net.Sockets;
using System.Threading;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Net.Tcp;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>
	/// What the gateway job tests do as a device or a web part: connections to TCP 30175 (the server's own protocol),
	/// commands over a trusted connection, and reads of the stored result (parameterized SQL, polled while the gateway
	/// works).
	/// </summary>
	internal static class GatewayClient
	{
		/// <summary>
		/// A connection to TCP 30175 logged in with $FRLIN (answered by $FRSES).
		/// </summary>
		public static TcpClient Login(string strUsername, string strPassword, out NetworkStream stream)
		{
			TcpClient client = new TcpClient("127.0.0.1", 30175);
			stream = client.GetStream();
			stream.ReadTimeout = 20000;
			Send(stream, new FRLIN(null, strUsername, strPassword).ToSentence());
			Assert.True(FRSES.IsFRSES(Receive(stream)));
			return client;
		}

		/// <summary>
		/// A command sent as the web parts send it: over a trusted connection in the user's session.
		/// </summary>
		public static GenericCmd Trusted(GateUser user, FRCMD cmd)
		{
			GenericCmd response;
			using (AuthenticationManager.SwitchUser(user))
			{
				WelmeRelClientTrust.Execute(cmd, out response);
			}
			return response;
		}

		public static void Send(NetworkStream stream, Sentence sentence)
		{
			byte[] arrData = sentence.ToByteArray();
			stream.Write(arrData, 0, arrData.Length);
		}

		public static Sentence Receive(NetworkStream stream)
		{
			Parser parser = new Parser();
			byte[] arrBuffer = new byte[1];
			Sentence sentence;
			while ((sentence = parser.NextSentence()) == null)
			{
				Assert.True(stream.Read(arrBuffer, 0, 1) > 0, "The server closed the connection");
				parser.Write(arrBuffer, 0, 1);
			}
			return sentence;
		}

		public static object Scalar(string strSql, params object[] arrValues)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
			{
				foreach (object oValue in arrValues)
				{
					cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, oValue);
				}
				conn.Open();
				return cmd.ExecuteScalar();
			}
		}

		/// <summary>
		/// The count that the SQL returns once it is not 0, or 0 after 15 s.
		/// </summary>
		public static long Count(string strSql, params object[] arrValues)
		{
			long lngCount = 0;
			for (int i = 0; i < 60 && (lngCount = Convert.ToInt64(Scalar(strSql, arrValues))) == 0; i++)
			{
				Thread.Sleep(250);
			}
			return lngCount;
		}
	}
}
