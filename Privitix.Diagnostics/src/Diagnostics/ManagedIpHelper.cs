using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace Privitix.Diagnostics
{
    /// <summary>
    /// One IPv4 TCP connection or listener of the machine, with the process that owns it.
    /// </summary>
    public class TcpRow
    {
        private IPEndPoint m_localEndPoint;
        private IPEndPoint m_remoteEndPoint;
        private int m_iProcessId;

        public TcpRow(IPEndPoint localEndPoint, IPEndPoint remoteEndPoint, int iProcessId)
        {
            m_localEndPoint = localEndPoint;
            m_remoteEndPoint = remoteEndPoint;
            m_iProcessId = iProcessId;
        }

        public IPEndPoint LocalEndPoint
        {
            get { return m_localEndPoint; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return m_remoteEndPoint; }
        }

        public int ProcessId
        {
            get { return m_iProcessId; }
        }
    }

    /// <summary>
    /// The machine's TCP table through the IP helper API of Windows (iphlpapi.dll).
    /// </summary>
    public static class ManagedIpHelper
    {
        private const int AF_INET = 2;
        private const int TCP_TABLE_OWNER_PID_ALL = 5;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [StructLayout(LayoutKind.Sequential)]
        private struct MIB_TCPROW_OWNER_PID
        {
            public uint dwState;
            public uint dwLocalAddr;
            public uint dwLocalPort;
            public uint dwRemoteAddr;
            public uint dwRemotePort;
            public uint dwOwningPid;
        }

        [DllImport("iphlpapi.dll", SetLastError = true)]
        private static extern int GetExtendedTcpTable(IntPtr pTcpTable, ref int dwOutBufLen, bool sort, int ipVersion, int tblClass, int reserved);

        /// <summary>
        /// Every IPv4 TCP row (listeners and connections), sorted by local address and port when
        /// bSorted is set.
        /// </summary>
        public static IList<TcpRow> GetExtendedTcpTable(bool bSorted)
        {
            List<TcpRow> lstRows = new List<TcpRow>();
            int iBufferSize = 0;
            int iResult = GetExtendedTcpTable(IntPtr.Zero, ref iBufferSize, bSorted, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
            while (true)
            {
                IntPtr pTable = Marshal.AllocHGlobal(iBufferSize);
                try
                {
                    iResult = GetExtendedTcpTable(pTable, ref iBufferSize, bSorted, AF_INET, TCP_TABLE_OWNER_PID_ALL, 0);
                    // The table may have grown between the two calls: iBufferSize now holds the
                    // size needed, so try again.
                    if (iResult == ERROR_INSUFFICIENT_BUFFER)
                        continue;
                    if (iResult != 0)
                        throw new Win32Exception(iResult);

                    int iRows = Marshal.ReadInt32(pTable);
                    IntPtr pRow = new IntPtr(pTable.ToInt64() + Marshal.SizeOf(typeof(int)));
                    int iRowSize = Marshal.SizeOf(typeof(MIB_TCPROW_OWNER_PID));
                    for (int i = 0; i < iRows; i++)
                    {
                        MIB_TCPROW_OWNER_PID row = (MIB_TCPROW_OWNER_PID)Marshal.PtrToStructure(pRow, typeof(MIB_TCPROW_OWNER_PID));
                        lstRows.Add(new TcpRow(
                            new IPEndPoint(row.dwLocalAddr, m_Port(row.dwLocalPort)),
                            new IPEndPoint(row.dwRemoteAddr, m_Port(row.dwRemotePort)),
                            (int)row.dwOwningPid));
                        pRow = new IntPtr(pRow.ToInt64() + iRowSize);
                    }
                    return lstRows;
                }
                finally
                {
                    Marshal.FreeHGlobal(pTable);
                }
            }
        }

        /// <summary>
        /// The table keeps ports in network byte order in the low 16 bits.
        /// </summary>
        private static int m_Port(uint dwPort)
        {
            return ((int)(dwPort & 0xFF) << 8) | (int)((dwPort >> 8) & 0xFF);
        }
    }
}
