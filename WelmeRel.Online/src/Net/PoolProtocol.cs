using Privitix.Nmea;
using WelmeRel.Online.Net.Tcp;

namespace WelmeRel.Online.Net {
	public abstract class PoolProtocol : Protocol {
		public PoolProtocol(NmeaConnection nmeaConn) : base(nmeaConn) {
		}

		public abstract Privitix.Nmea.IPoolParser PoolParser {
            get;
        }

		/// <summary>
		/// A pooled connection that has just restarted resets the parser before parsing. Otherwise
		/// bytes left over from the previous device would be merged into the new data.
		/// </summary>
		public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength) {
			// Resets pool parser for pooled connection
			TcpPoolConnection tcpPoolConn = this.NmeaConnection as TcpPoolConnection;
			if (tcpPoolConn != null && tcpPoolConn.IsJustRestarted) {
				PoolParser.Reset();
			}

			base.TranslateFromDevice(arrData, iStart, iLength);
		}

		/// <summary>
		/// Returns true only when the login was passed to another pooled connection. The caller
		/// then stops handling the data.
		/// </summary>
		protected virtual bool PoolLogin(byte[] arrSentence, string strDeviceID) {
			TcpPoolConnection conn = (this.NmeaConnection as TcpPoolConnection);

			if (conn != null && strDeviceID != null && this.NmeaConnection.Session == null) {
				// Merges login message with buffer
				byte [] arrBuffer = PoolParser.ReadBuffer(); // KeepReader alive
				// The login sentence is merged with the bytes already buffered, so the connection
				// that takes the login also gets those bytes.
				byte[] arrLogin = Parser.Merge(arrSentence, arrBuffer);
				
				if (conn.UsePooledConnection(arrLogin, strDeviceID)) {
					// The Login message has been redirected to another thread
					// for another device
					return true;
				}

				// this device is secondary, do a regular login
				this.NmeaConnection.Login("IMEI", strDeviceID, null);
				// When the login stays here, the buffer taken out by ReadBuffer is written back.
				// Without this the data would be lost.
				if (arrBuffer != null) {
                    PoolParser.Write(arrBuffer);
				}
			}
			else if (strDeviceID != null) {
				// On non-pooled connections, or ones already logged in, only a plain IMEI login is
				// done. With a null device ID nothing happens.
				this.NmeaConnection.Login("IMEI", strDeviceID, null);
			}
			return false;
		}
	}
}
