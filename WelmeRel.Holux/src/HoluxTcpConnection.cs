using WelmeRel.Online.Net.Tcp;
using System.Net.Sockets;
using WelmeRel.Online;
using NLog;

namespace WelmeRel.Holux
{
	public class HoluxTcpConnection : TcpConnection
	{
		#region Fields
		static Logger m_nlog = LogManager.GetCurrentClassLogger();	
		#endregion	

		/// <summary>
		/// Create a new Holux connection.
		/// </summary>
		/// <param name="socket">The socket where the connection should take place on.</param>
		public HoluxTcpConnection(Socket socket):base(socket)
		{
		}


		/// <summary>
		/// Create the Holux protocol
		/// </summary>
		protected override WelmeRel.Online.Net.Protocol CreateProtocol()
		{
			// Each socket gets its own HoluxProtocol, so format flags and SOS state are per
			// connection.
			return new HoluxProtocol(this);
		}
	}
}
