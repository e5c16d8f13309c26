using System;
using System.Text;
using Privitix.Buffer;
using Privitix.Nmea;
using Privitix.Message;

using NLog;

namespace WelmeRel.SelvoVel
{
	/// <summary>
	/// Turns the buffered byte stream into track points, one per NextTrackPoint call. One buffered
	/// history record can yield several points.
	/// </summary>
	public class SelvoVelParser : IPoolParser
	{
		private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Holds up to 2048 bytes of incoming data.
		/// </summary>
		private Circular m_cirbuf = new Circular( 2048 );
		private MSISDN? m_msisdn = null;

		private byte[] m_arrHistoryData = null;
		private int m_iHistoryIndex = 0;

		public SelvoVelParser()
		{
		}


		public virtual void SetMSISDN( MSISDN msisdn )
		{
			m_msisdn = msisdn;
		}

		public virtual int Write( byte[] arrData )
		{
			if( arrData == null )
				return 0;
			// When new data would not fit, all buffered data is dropped rather than partly kept.
			if( m_cirbuf.UsedLength + arrData.Length > m_cirbuf.Length )
			{
				m_cirbuf.Reset();
			}
			return m_cirbuf.Write( arrData );
		}

		public void Write( string strData )
		{
			if( strData == null )
				return;

			Write( Encoding.ASCII.GetBytes( strData ) );
		}

		public void Reset()
		{
			m_cirbuf.Reset();
			m_arrHistoryData = null;
			// Clears the MSISDN too, so it must be set again after a reset.
			m_msisdn = null;
			m_iHistoryIndex = 0;
		}

		public byte[] ReadBuffer()
		{
			return m_cirbuf.Read( m_cirbuf.UsedLength );
		}

		/// <summary>
		/// Precondition: Must have called Write( string strData ) before this func is called
		/// </summary>
		public virtual SelvoVelTrackPoint NextTrackPoint()
		{

			SelvoVelTrackPoint tp = null;
			int iEndIndex = 0;

			// While a history record is pending, each call returns its next entry; a failing index
			// ends the record and parsing continues with the buffered lines.
			if( m_arrHistoryData != null )
			{
				// Continue to parse Tracks
				m_iHistoryIndex++;
				try
				{
					if( m_msisdn != null )
					{
						tp = new SelvoVelTrackPointHistory( m_arrHistoryData, m_iHistoryIndex, ( MSISDN )m_msisdn );
					}
					else
					{
						tp = new SelvoVelTrackPointHistory( m_arrHistoryData, m_iHistoryIndex );
					}
				}
				catch( Exception )
				{
					// reset the history
					m_arrHistoryData = null;
					m_iHistoryIndex = 0;

				}
				if( tp != null )
					return tp;


			}


			do
			{

				// Look for a char that indicates that data have been received from the text string.
				iEndIndex = m_cirbuf.FindData( ( byte )'\r' );

				if( iEndIndex != -1 )
				{
					byte[] arrData = m_cirbuf.Read( iEndIndex + 1 );

					// The order R10, real-time, history, confirm decides which type claims a line;
					// each constructor throws when the line is not its type.
					if( tp == null && SelvoVelTrackPointR10.IsR10( arrData ) )
					{
						tp = new SelvoVelTrackPointR10( arrData );
					}
					if( tp == null )
					{
						// First check if it is a real-time track
						try
						{
							if( m_msisdn != null )
							{
								tp = new SelvoVelTrackPointRover( arrData, ( MSISDN )m_msisdn );
							}
							else
							{
								tp = new SelvoVelTrackPointRover( arrData );
							}
						}
						catch( Exception )
						{
							// Not a valid RealTime track.
						}

					}

					if( tp == null )
					{
						try
						{
							if( m_msisdn != null )
							{
								tp = new SelvoVelTrackPointHistory( arrData, 0, ( MSISDN )m_msisdn );
							}
							else
							{
								tp = new SelvoVelTrackPointHistory( arrData, 0 );
							}
							// Kept only after entry 0 parsed, so later calls continue from index
							// 1.
							m_arrHistoryData = arrData;
							m_iHistoryIndex = 0;
						}
						catch( Exception )
						{
						}

					}

					if( tp == null )
					{
						try
						{
							if( m_msisdn != null )
							{
								tp = new SelvoVelConfirm( arrData, ( MSISDN )m_msisdn );
							}
							else
							{
								tp = new SelvoVelConfirm( arrData );
							}
						}
						catch( Exception )
						{
						}

					}
				}

			} while( iEndIndex != -1 && tp == null );

			return tp;

		}



	}
}
