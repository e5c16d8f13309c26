using System;
using System.Text;

using WelmeRel.Online.Directory;
using Privitix.Message;

namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Sample:  <c>$CONFIRM,112114,8,,</c> 
	/// </summary>
	public class SelvoVelConfirm : SelvoVelTrackPoint
	{
		public SelvoVelConfirm( string strData ) : base( strData )
		{
			// Throws SelvoVelInvalidTrackPointException when the text has no CONFIRM; the parser
			// relies on this to try the next record type.
			m_Parse( strData );
		}

		public SelvoVelConfirm( byte[] arrData ) : this( Encoding.ASCII.GetString( arrData ) )
		{
		}

		public SelvoVelConfirm( byte[] arrData, MSISDN msisdn )
			: this( arrData )
		{
			SetMSISDN( msisdn );
		}

		private void m_Parse( string strData )
		{

			if( strData.IndexOf( "CONFIRM", StringComparison.OrdinalIgnoreCase ) != -1 )
			{
				string[] arrParts = strData.Split( ',' );
				IMEI? imei;
				// The IMEI is set only if the first comma field parses; otherwise the record
				// carries no IMEI.
				if( WelmeRel.Online.Directory.IMEI.TryParse( arrParts[0], out imei ) )
				{
					SetIMEI( imei.Value.ToString() );
				}

			}
			else
			{
				throw new SelvoVelInvalidTrackPointException( "No CONFIRM message" );
			}
		}
	}
}
