// Stand-in for OpenPop.Pop3.Pop3Client of OpenPop.NET (not served by NuGet); written for this project from its
// callers (WelmeRel.Pop PopMessageProvider), not from the original source. A POP3 client (RFC 1939) over TCP,
// optionally TLS: USER/PASS login, STAT, RETR, DELE, QUIT on dispose (the server deletes the marked messages then).
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

using OpenPop.Mime;

namespace OpenPop.Pop3
{
	public class Pop3Client : IDisposable
	{
		private TcpClient m_tcpClient = null;
		private Stream m_stream = null;
		private bool m_bAuthenticated = false;

		/// <summary>
		/// Connects to the server and reads its greeting.
		/// </summary>
		public void Connect(string strHostname, int iPort, bool bUseSsl)
		{
			if (m_tcpClient != null)
			{
				throw new InvalidOperationException("Already connected");
			}

			m_tcpClient = new TcpClient();
			m_tcpClient.ReceiveTimeout = 60000;
			m_tcpClient.SendTimeout = 60000;
			m_tcpClient.Connect(strHostname, iPort);
			m_stream = m_tcpClient.GetStream();
			if (bUseSsl)
			{
				SslStream ssl = new SslStream(m_stream, false);
				ssl.AuthenticateAsClient(strHostname);
				m_stream = ssl;
			}
			m_ReadResponse();
		}

		/// <summary>
		/// Logs in with USER and PASS.
		/// </summary>
		public void Authenticate(string strUsername, string strPassword)
		{
			m_CheckConnected();
			m_Command("USER " + strUsername);
			m_Command("PASS " + strPassword);
			m_bAuthenticated = true;
		}

		/// <summary>
		/// Number of messages in the mailbox (STAT).
		/// </summary>
		public int GetMessageCount()
		{
			m_CheckAuthenticated();
			string strResponse = m_Command("STAT");
			string[] arrParts = strResponse.Split(' ');
			return int.Parse(arrParts[1]);
		}

		/// <summary>
		/// Downloads message iMessageNumber (1 to GetMessageCount()) with RETR.
		/// </summary>
		public Message GetMessage(int iMessageNumber)
		{
			m_CheckAuthenticated();
			m_Command("RETR " + iMessageNumber);

			MemoryStream ms = new MemoryStream();
			while (true)
			{
				string strLine = m_ReadLine();
				if (strLine == ".")
				{
					break;
				}
				// A leading dot is doubled by the server (byte stuffing)
				if (strLine.StartsWith("..", StringComparison.Ordinal))
				{
					strLine = strLine.Substring(1);
				}
				byte[] arrLine = Encoding.GetEncoding("iso-8859-1").GetBytes(strLine + "\r\n");
				ms.Write(arrLine, 0, arrLine.Length);
			}
			return new Message(ms.ToArray());
		}

		/// <summary>
		/// Marks message iMessageNumber for deletion (DELE); the server deletes it when the session ends.
		/// </summary>
		public void DeleteMessage(int iMessageNumber)
		{
			m_CheckAuthenticated();
			m_Command("DELE " + iMessageNumber);
		}

		/// <summary>
		/// Ends the session (QUIT) and closes the connection.
		/// </summary>
		public void Disconnect()
		{
			if (m_tcpClient != null)
			{
				try
				{
					if (m_stream != null)
					{
						m_Command("QUIT");
					}
				}
				catch (IOException)
				{
				}
				catch (Pop3Exception)
				{
				}
				finally
				{
					if (m_stream != null)
					{
						m_stream.Close();
					}
					m_tcpClient.Close();
					m_stream = null;
					m_tcpClient = null;
					m_bAuthenticated = false;
				}
			}
		}

		public void Dispose()
		{
			Disconnect();
		}

		private void m_CheckConnected()
		{
			if (m_tcpClient == null)
			{
				throw new InvalidOperationException("Not connected");
			}
		}

		private void m_CheckAuthenticated()
		{
			m_CheckConnected();
			if (!m_bAuthenticated)
			{
				throw new InvalidOperationException("Not authenticated");
			}
		}

		private string m_Command(string strCommand)
		{
			byte[] arrCommand = Encoding.ASCII.GetBytes(strCommand + "\r\n");
			m_stream.Write(arrCommand, 0, arrCommand.Length);
			m_stream.Flush();
			return m_ReadResponse();
		}

		private string m_ReadResponse()
		{
			string strResponse = m_ReadLine();
			if (!strResponse.StartsWith("+OK", StringComparison.Ordinal))
			{
				throw new Pop3Exception("POP3 server error: " + strResponse);
			}
			return strResponse;
		}

		private string m_ReadLine()
		{
			MemoryStream ms = new MemoryStream();
			while (true)
			{
				int b = m_stream.ReadByte();
				if (b == -1)
				{
					throw new IOException("POP3 server closed the connection");
				}
				if (b == '\n')
				{
					break;
				}
				ms.WriteByte((byte)b);
			}
			string strLine = Encoding.GetEncoding("iso-8859-1").GetString(ms.ToArray());
			return strLine.TrimEnd('\r');
		}
	}

	/// <summary>
	/// A negative reply (-ERR) of the POP3 server.
	/// </summary>
	public class Pop3Exception : Exception
	{
		public Pop3Exception(string strMessage)
			: base(strMessage)
		{
		}
	}
}
