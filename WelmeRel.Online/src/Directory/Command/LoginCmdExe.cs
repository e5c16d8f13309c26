/*
 * Logs a connection in from FRVAL sentences that carry an IMEI, a username, a password or a device
 * name. The password arrives transformed and is passed through FRLIN.InvertString before it is
 * stored. Commit logs in by IMEI when one was given, and otherwise by username and password.
 */
using System;
using Privitix.Nmea;
using WelmeRel.Online.Command;
using Privitix.Reflection;

namespace WelmeRel.Online.Directory.Command
{
	[Loadable( Installable=true, Description="Handles login to WelmeRel Server" ) ]
	public class LoginCmdExe : IncomingCmd
	{
 
		private String m_strImei			= null;
		private String m_strUsername		= null;
		private String m_strPassword		= null;
		private String m_strDeviceName		= null;

		public override void Begin()
		{
		}

		protected override void DoProcessSentence(Sentence sentence)
		{
			if( FRVAL.IsFRVAL( sentence ) )
			{
				FRVAL frval = new FRVAL( sentence );
				// Names are matched with IsName; a repeated name overwrites the earlier value.
				if( frval.IsName( "imei" ) )
					m_strImei = frval.Value;
				else
					if( frval.IsName( "username" ) )
						m_strUsername = frval.Value;
				else 
					if( frval.IsName( "pw" ) )
						m_strPassword = FRLIN.InvertString( frval.Value );
				else
					if( frval.IsName("devicename") )
						m_strDeviceName = frval.Value;
			}
		}

		public override void Commit()
		{
			// An IMEI takes precedence even when a username and password were also sent.
			if( m_strImei != null )
				{
					// login with the imei
					NmeaConnection.Login( "imei", m_strImei, null );
				}
			else
				{
					NmeaConnection.Login( null, m_strUsername, m_strPassword );
				}
	
			base.Commit ();
		}

		public override void Rollback()
		{
		}
		
		/// <summary>
		/// Lets this command run before the connection is authenticated.
		/// </summary>
		public override bool PermitAnonymousAccess 
		{
			get
			{
				return true;
			}
		}


		public override String Name
		{
			get{ return "_Login"; }
		}

		public override String Namespace
		{
			get{ return "WelmeRel"; }
		}

	}
}
