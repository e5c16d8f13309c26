/*
 * Sends a batch of commands to the server in one HTTP POST and returns the parsed replies. AddCmd
 * collects commands in a list; Execute writes them as XML into the request body for the /WelmeRel/
 * URL, waits for the response and parses it with CmdParserXML. Each of the three stages wraps its
 * failures in its own exception type: InvalidOperationException for building, GateConnectException
 * for the request and GateParseException for the response.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Xml;

using Privitix.Nmea;
using Privitix.Nmea.Command;
using System.Collections;

namespace WelmeRel.Client
{
	public class WelmeRelClientHttp
	{
		private string m_strHostName = "server.example";
		private int m_iPort = 8008;
		private string m_strUrl = null;
		private HttpWebRequest m_webRequest = null;

		NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Never cleared here, so a second Execute sends the earlier commands again along with any
		/// added later.
		/// </summary>
		private ArrayList m_listCmds = new ArrayList();

		public WelmeRelClientHttp(string strHostName, int iPort)
		{
			if (strHostName == null)
				throw new ArgumentException("Hostname cannot be null");

			m_strHostName = strHostName;
			m_iPort = iPort;
			// Built from the given host and port and always ends in /WelmeRel/.
			m_strUrl = "http://" + strHostName + ":" + iPort + "/WelmeRel/";
		}

		public WelmeRelClientHttp() : this("server.example", 8008)
		{
		}

		public string ServerUrl
		{
			get { return m_strUrl; }
		}

		public string ServerHostName
		{
			get { return m_strHostName; }
		}

		public int ServerPort
		{
			get { return m_iPort; }
		}

		virtual public void AddCmd(CmdBase cmd)
		{
			m_listCmds.Add(cmd);
		}

		virtual public GenericCmd[] Execute()
		{
			HttpWebResponse webResponse = null;
			GenericCmd[] arrRet = null;

			// Build and send request
			try
			{
				// A request can only be sent once, so each call builds a new one.
				m_webRequest = null;
				if (m_webRequest == null)
				{
					m_webRequest = (HttpWebRequest)HttpWebRequest.Create(m_strUrl);
					m_webRequest.Method = "POST";
				}

				// Chunked, so the body length need not be known before the XML is written.
				m_webRequest.SendChunked = true;
				Stream reqStream = m_webRequest.GetRequestStream();
				XmlWriter writer = new XmlTextWriter(reqStream, new UTF8Encoding()); 
				// A single "welmerel" root wraps every command. With no commands the root element
				// is empty.
				writer.WriteStartElement("welmerel");

				foreach (CmdBase cmd in m_listCmds)
					cmd.ToXML(writer);

				writer.WriteEndElement();
				// Writer and stream are closed to finish the body before GetResponse is called
				// below.
				writer.Close();
				reqStream.Close();
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("Could not build XML", ex);
			}

			// Get response
			try
			{
				webResponse = (HttpWebResponse)m_webRequest.GetResponse();
			}
			catch (Exception ex)
			{
				throw new GateConnectException("Could not connect to server", ex);
			}

			// Parse response (XML)
			try
			{
				Stream respStream = webResponse.GetResponseStream();
				XmlTextReader reader = new XmlTextReader(respStream);
				// A null resolver stops the reader from fetching external resources named in the
				// response.
				reader.XmlResolver = null;

				CmdParserXML parser = new CmdParserXML(reader);
				arrRet = parser.Parse();
				reader.Close();
			}
			catch (Exception ex)
			{
				throw new GateParseException("Could not understand response from server", ex);
			}

			return arrRet;

		}
	}
}
