/*
 * Accepts TCP connections and runs one restarter command per connection. Start binds the listener
 * and queues m_Listen on the thread pool, which accepts sockets and queues m_Execute for each one.
 * m_Execute reads an XML command, picks a service-name override by the client's IP from the
 * mappings read at construction, runs RestarterExecute and writes the XML response back before
 * closing the socket. Stop clears m_bStarted and stops the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;

using Privitix.Restarter.Client;
using Privitix.SysMonitor;

using NLog;

namespace Privitix.Restarter
{
	public class RestarterListener : MonitorPlugin
	{
		/// <summary>
		/// Client IP text to service name; stays null when the file is absent or another
		/// constructor is used, and then no overrides apply.
		/// </summary>
		private Dictionary<string, string> m_dictSharedInstallationMappings;
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
		private bool m_bStarted = false;
		private TcpListener m_tcpListener = null;
		/// <summary>
		/// Default port; only the parameterless constructor can replace it, from the RestarterPort
		/// setting.
		/// </summary>
		private int m_iPort = 11300;
		private IPAddress m_ipAddress = IPAddress.Any;
		/// <summary>
		/// Read timeout in milliseconds for receiving a command.
		/// </summary>
		private int m_iTimeout = 10000;

		/// <summary>
		/// Throws InvalidOperationException unless RestarterEnabled equals "true" ignoring case,
		/// and int.Parse throws on a non-numeric port. A missing mapping file means no overrides,
		/// but a file that exists and yields no mappings throws FormatException, even when it
		/// merely has no complete Map entry.
		/// </summary>
		public RestarterListener()
		{
			string strEnabled = ConfigurationManager.AppSettings["RestarterEnabled"];
			if ((strEnabled != null)
					&& (string.Compare(strEnabled, "true", true) == 0))
			{
				string strPort = ConfigurationManager.AppSettings["RestarterPort"];
				if (strPort != null)
				{
					m_iPort = int.Parse(strPort);
				}

				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"SharedInstallationMappings.xml");
				FileInfo fileInfo = new FileInfo(path);
				if (fileInfo.Exists)
				{
					m_dictSharedInstallationMappings = ReadSharedInstallationMappingsFile(path);

					if (m_dictSharedInstallationMappings != null)
					{
						
					}
					else
					{
						throw new FormatException(string.Format("Could not read shared installation mappings from existing file {0}", path));
					}
				}
			}
			else
			{
				throw new InvalidOperationException("RestarterEnabled not set to true in App.Config");
			}
		}

		/// <summary>
		/// Skips the configuration and the mapping file, so no IP overrides are used.
		/// </summary>
		public RestarterListener(IPAddress ipAddress, int iPort)
		{
			m_ipAddress = ipAddress;
			m_iPort = iPort;
		}

		public RestarterListener(IPAddress ipAddress, int iPort, int iTimeout)
		{
			m_ipAddress = ipAddress;
			m_iPort = iPort;
			m_iTimeout = iTimeout;
		}

		public override void Start()
		{
			if (!m_bStarted)
			{
				m_tcpListener = new TcpListener(m_ipAddress, m_iPort);
				m_tcpListener.Start();

				// Set before the accept loop is queued, because m_Listen runs only while this is
				// true.
				m_bStarted = true;

				ThreadPool.QueueUserWorkItem(new WaitCallback(m_Listen));

				m_nlog.Info("Started Restarter PlugIn Address = {0}, Port = {1}", m_ipAddress, m_iPort);
			}
		}

		public override void Stop()
		{
			if (m_bStarted)
			{
				m_bStarted = false;
				// Stopping the listener makes a blocked AcceptSocket throw, which frees the accept
				// thread.
				m_tcpListener.Stop();
			}
		}

		private void m_Listen(Object state)
		{
			m_nlog.Info("Listener started");

			while (m_bStarted)
			{
				try
				{
					Socket soc = m_tcpListener.AcceptSocket();
					m_nlog.Info("New socket {0}", soc);

					ThreadPool.QueueUserWorkItem(new WaitCallback(m_Execute), soc);
				}
				catch (Exception e)
				{
					// After Stop the exception is expected; continue re-tests the loop condition,
					// which is now false, so the loop exits without logging.
					if (!m_bStarted)
						continue;
					m_nlog.ErrorException(e.GetType().ToString(), e);
				}
			}

			m_nlog.Info("Listener ended");
		}

		/// <summary>
		/// Runs on a pool thread for one accepted socket and handles exactly one command and
		/// response.
		/// </summary>
		private void m_Execute(Object state)
		{
			Socket soc = (Socket)state;

			try
			{
				NetworkStream stream = new NetworkStream(soc);
				stream.ReadTimeout = m_iTimeout;

				XmlTextReader xtr = new XmlTextReader(stream);
				// DTDs are refused and no resolver is set, so parsing the command fetches no
				// external resources.
				xtr.DtdProcessing = DtdProcessing.Prohibit;
				xtr.XmlResolver = null;
				RestarterCommand command = new RestarterCommand();
				command.ReadXml(xtr);
				m_nlog.Info("Command {0}", command);

				string strServiceMapping = null;
				if (m_dictSharedInstallationMappings != null)
				{
					IPEndPoint ipep = soc.RemoteEndPoint as IPEndPoint;
					if (ipep != null)
					{
						// Lookup key is IPAddress.ToString(), so file entries must match that text
						// form, such as dotted-quad text for an IPv4 client.
						string strDottedQuadIPAddress = ipep.Address.ToString();
						if (m_dictSharedInstallationMappings.ContainsKey(strDottedQuadIPAddress))
						{
							strServiceMapping = m_dictSharedInstallationMappings[strDottedQuadIPAddress];
						}
					}
				}
				RestarterExecute restarterExecute = null;
				if (strServiceMapping != null)
				{
					restarterExecute = new RestarterExecute(strServiceMapping);
				}
				else
				{	
					// Without a mapping the command's own target name is used.
					restarterExecute = new RestarterExecute();
				}
				RestarterResponse response = restarterExecute.Execute(command);
				m_nlog.Info("Response {0}", response);

				XmlTextWriter xtw = new XmlTextWriter(stream, null);
				response.WriteXml(xtw);
				xtw.Flush();

				xtw.Close();
				stream.Close();
			}
			catch (Exception e)
			{
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}

			// Closing is in its own try so the socket is closed even after a failed read, parse or
			// write.
			try
			{
				soc.Close();
			} 
			catch (Exception e)
			{
				m_nlog.ErrorException(e.GetType().ToString(), e);
			}
		}

		/// <summary>
		/// Collects Map elements holding ClientIP and ServiceName children; a Map with either
		/// missing or empty is skipped. Returns null when no Map is complete, and also on any
		/// error, such as a repeated ClientIP making Add throw, which discards every mapping read
		/// so far.
		/// </summary>
		private Dictionary<string, string> ReadSharedInstallationMappingsFile(string strXmlFilePath)
		{
			Dictionary<string, string> dictClientIPsToServiceNameMappings = null;

			try {
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				// Fragment conformance lets the file hold several top-level Map elements without a
				// single root.
				xmlReaderSettings.ConformanceLevel = ConformanceLevel.Fragment;

				XmlReader xmlReader = XmlReader.Create(strXmlFilePath, xmlReaderSettings);
				if (xmlReader != null) {
					try {
						while (xmlReader.Read()) {
							if (xmlReader.NodeType == XmlNodeType.Element) {
								if (xmlReader.LocalName == "Map") {
									// Read an entire mapping!

									string strClientIP = null;
									string strServiceName = null;

									// Consumes child nodes until this Map's end tag, so the outer
									// loop resumes after it.
									while (xmlReader.Read()) {
										if (xmlReader.NodeType == XmlNodeType.Element) {
											if (xmlReader.LocalName == "ClientIP") {
												strClientIP = xmlReader.ReadString();
											} else if (xmlReader.LocalName == "ServiceName") {
												strServiceName = xmlReader.ReadString();
											}
										} else if (xmlReader.NodeType == XmlNodeType.EndElement) {
											if (xmlReader.LocalName == "Map") {
												if (!string.IsNullOrEmpty(strClientIP)
													&& !string.IsNullOrEmpty(strServiceName)) {
													if (dictClientIPsToServiceNameMappings == null) {
														dictClientIPsToServiceNameMappings = new Dictionary<string, string>();
													}

													dictClientIPsToServiceNameMappings.Add(strClientIP, strServiceName);
												}

												// Done reading this Map!
												break;
											}
										}
									}
								}
							}
						}
					} finally {
						xmlReader.Close();
					}
				}
			} catch (Exception e) {
				m_nlog.Error("Could not read client IP and Port to service name mappings: {0}. Error message: {1}", strXmlFilePath, e.ToString());
				dictClientIPsToServiceNameMappings = null;
			}

			return dictClientIPsToServiceNameMappings;
		}
	}
}
