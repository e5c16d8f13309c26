using System;
using System.Collections.Generic;
using System.Text;

using NLog;

using Privitix.Geo;

using WelmeRel.Online.Net;

namespace WelmeRel.Jalterex
{
	/// <summary>
	/// Base of the Jalterex protocols (TelTcpProtocol over TCP and UDP, TelUdpProtocol): the
	/// protocol ID "Jalterex" and the helpers both of them use.
	/// </summary>
	public abstract class TelProtocol : Protocol
	{
		protected static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public TelProtocol( NmeaConnection nmeaConn )
			: base( nmeaConn )
		{
		}

		/// <summary>
		/// Same ID as the listeners' ProtocolID and the device definitions' NamespaceName.
		/// </summary>
		public override string StringID
		{
			get{ return "Jalterex"; }
		}

		/// <summary>
		/// True when the first iLength bytes are printable ASCII text (CR, LF and TAB allowed), as
		/// commands typed by a user and the device's text replies are; binary data such as the
		/// acknowledgements is not.
		/// </summary>
		public static bool IsASCII( byte[] arrData, int iLength )
		{
			if( arrData == null || iLength <= 0 || iLength > arrData.Length )
			{
				return false;
			}

			for( int i = 0; i < iLength; i++ )
			{
				byte b = arrData[ i ];
				if( ( b < 0x20 || b > 0x7E ) && b != 0x0D && b != 0x0A && b != 0x09 )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Logs the bytes in hex at debug level, prefixed by strLabel.
		/// </summary>
		protected void LogBinary( string strLabel, byte[] arrData )
		{
			if( arrData != null && m_nlog.IsDebugEnabled )
			{
				StringBuilder sb = new StringBuilder( strLabel );
				sb.Append( ' ' );
				sb.Append( BitConverter.ToString( arrData ) );
				m_nlog.Debug( sb.ToString() );
			}
		}

		/// <summary>
		/// Routes one decoded Jalterex packet: its track point with its status values.
		/// </summary>
		protected void JalterexToWelmeRel( TrackPoint tp, Dictionary<string, object> dicStatus )
		{
			ToWelmeRel( tp, dicStatus );
		}
	}
}
