/*
 * Decodes a legacy sentence with command 0x9955 by reading its whole data block as RMC text from
 * offset 0. A null or other sentence is rejected with FormatException. Any error inside, including
 * null Data from a frame of 17 bytes or fewer, is rethrown as FormatException wrapping the
 * original.
 */
using System;
using Privitix;
using Privitix.Geo;
using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
	public class JalneriaTcpReport : JalneriaTcpBase
	{
		public JalneriaTcpReport( JalneriaTcpSentence sen )
			: base( sen )
		{}

		public static bool IsReport( JalneriaTcpSentence sen )
		{
			return sen != null && sen.Command == 0x9955;
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("JalneriaTcpReport.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			JalneriaTcpSentence sen = sentence as JalneriaTcpSentence;

			if( !IsReport( sen ) )
			{
				throw new FormatException( string.Format( "Not a Jalneria report {0}", sentence ) );
			}
			try
			{	
				ParseRMC( sen.Data, 0, sen.Data.Length );
			}
			catch( Exception ex )
			{
				throw new FormatException( string.Format( "Not a Jalneria report {0}", sentence ), ex );
			}
		}

	}
}
