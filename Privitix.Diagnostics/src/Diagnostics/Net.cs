using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// Network diagnostics
    /// </summary>
    public static class Net
    {
        private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Test if a port is open or not
        /// </summary>
        /// <param name="iPort">Port to test</param>
        public static bool IsPortOpen(int iPort)
        {
            // Do test if port is busy
            return GetListenersOnPort(iPort).Count == 0;
        }

        /// <summary>
        /// Gets a list of listeners on a port
        /// </summary>
        public static IList<KeyValuePair<string, string>> GetListenersOnPort(int iPort)
        {
            m_nlog.Info("GetListenersOnPort: {0}", iPort);
            // Gets a list of process id and process name who has in use the port
            IDictionary<string, string> dicTemp = new Dictionary<string, string>();

            // Any failure reading the TCP table is logged and swallowed, so the method returns an
            // empty list and IsPortOpen then reports the port as open.
            try
            {
                var tcpTable = ManagedIpHelper.GetExtendedTcpTable(true);

                foreach (TcpRow tcpRow in tcpTable)
                {
                    // Only the local port is compared; the remote end and connection state are
                    // ignored.
                    if (tcpRow.LocalEndPoint.Port == iPort)
                    {
                        // A per-row failure (process exited) is logged and skipped so the
                        // remaining rows are still checked; an unreadable MainModule falls back
                        // to the process name.
                        try
                        {
                            Process processTemp = Process.GetProcessById(tcpRow.ProcessId);
                            // Processes named "System" are never listed, so a port held only by
                            // them counts as open.
                            if (processTemp.ProcessName != "System")
                            {
                                string sFilenameTemp;
                                try
                                {
                                    sFilenameTemp = processTemp.MainModule.FileName;
                                }
                                catch (Exception exModule)
                                {
                                    m_nlog.ErrorException("Error reading port listener module", exModule);
                                    sFilenameTemp = processTemp.ProcessName;
                                }
                                // Dictionary.Add throws on a duplicate key, so a second row for
                                // the same process name lands in the inner catch; each name
                                // appears once.
                                dicTemp.Add(processTemp.ProcessName, sFilenameTemp);
                                m_nlog.Info("Found listener: {0}, on port: {1}", sFilenameTemp, iPort);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_nlog.ErrorException("Error determining port listener name", ex);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                m_nlog.ErrorException("Error determining if port is open", exc);
            }

            IList<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (KeyValuePair<string, string> pair in dicTemp)
            {
                list.Add(pair);
            }

            return list;
        }
    }
}
