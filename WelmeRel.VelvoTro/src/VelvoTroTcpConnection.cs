/*
 * Sends outgoing data over TCP wrapped in a VelvoTro frame that carries a per-connection sequence
 * number.
 */
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Net;
using System.Net.Sockets;
using NLog;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroTcpConnection : TcpConnection
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		private int m_iSeqNum = 0;

		public VelvoTroTcpConnection(Socket socket)
			: base(socket)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new VelvoTroProtocol(this);
		}

		protected override void DoProtocolToDevice(byte[] arrData)
		{
			byte[] arrMsg = VelvoTroProtocol.WrapData(arrData, m_iSeqNum);
			// Wrapping always adds framing bytes, so the raw-data trigger fires on every send.
			if (arrData.Length != arrMsg.Length)
				TriggerRawDataToDevice(arrMsg);
			base.DoProtocolToDevice(arrMsg);

			// The number is raised after each send, so the first frame carries 0.
			m_iSeqNum++;
		}
	}
}
