/*
 * Adapts the WelmeRel protocol to SMS. Incoming messages go through the base translation and are
 * then followed by a CR LF pair fed through the byte path, so the input ends with a line
 * terminator. Outgoing sentences are sent as their raw bytes, a null sentence is skipped, and no
 * checksum is used.
 */
using WelmeRel.Online.Directory;
using Privitix.Message;
using Privitix.Nmea;

using Privitix.Directory;
using Privitix.DAO;
using WelmeRel.Online;

namespace WelmeRel.Online.Net.Sms
{
	public class WelmeRelSmsProtocol : WelmeRelProtocol
	{
		public WelmeRelSmsProtocol(NmeaConnection nmeaConn)
			: base(nmeaConn)
		{
            
		}

        public override void TranslateFromDevice(ProviderMessage msg)
		{
			base.TranslateFromDevice (msg);
			
			byte[] bytes = new byte[] { (byte)13, (byte)10 };
			
			base.TranslateFromDevice(bytes, 0, bytes.Length);

		}

		public override void TranslateToDevice( Sentence sentence )
		{
			if ( sentence != null )
			{
				this.NmeaConnection.ProtocolToDevice(sentence.ToByteArray());
			}
		}
		
		protected override bool UseChecksum
		 {
			get
			{
				return false;
			}
		}

		public override string StringID
		{
			get
			{
				return "WelmeRel";
			}
		}

	}
}
