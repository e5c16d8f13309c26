using System.Net.Sockets;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Xexun
{
	/// <summary>
	/// TCP connection of a Xexun unit.
	/// </summary>
	public class XexunTcpConnection : TcpConnection
	{
		public XexunTcpConnection(Socket socket)
			: base(socket)
		{
		}

		protected override Protocol CreateProtocol()
		{
			return new XexunProtocol(this);
		}
	}
}
