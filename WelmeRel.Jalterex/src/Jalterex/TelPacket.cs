/*
 * Base for parsed Jalterex packets: ParseData runs a subclass's DoParseData once, and that fills
 * the track point, status values and one-wire readings through the protected setters.
 */
using System;
using System.Collections.Generic;

using Privitix.Geo;

namespace WelmeRel.Jalterex
{
	public abstract class TelPacket
	{
		private TrackPoint		_tp = null;
		private Dictionary<string,object> _dicStatus = new Dictionary<string, object>();
		private Dictionary<string, double> _dicOneWire = new Dictionary<string, double>();
		private bool			_bParseCalled = false;

		public abstract TelCodec	Codec{ get; }
		protected abstract int		DoParseData( byte[] arrData, int iStart );

		public TrackPoint		TrackPoint{ get{ return _tp; } }

		protected void			SetTrackPoint( TrackPoint tp )
		{
			_tp = tp;
		}

		public Dictionary<string, object>	Status{ get{ return _dicStatus; } }

		/// <summary>
		/// A repeated name overwrites the earlier value rather than throwing; AddOneWire behaves
		/// the same way.
		/// </summary>
		protected void			AddStatus( string strName, object oValue )
		{
			_dicStatus[ strName ] = oValue;
		}

		public Dictionary<string, double> OneWire{
			get { return _dicOneWire; }}

		protected void AddOneWire( string strSensorID, double dValue )
		{
			_dicOneWire[ strSensorID ] = dValue;
		}

		public int		ParseData( byte[] arrData, int iStart )
		{
			if( _bParseCalled )
			{
				throw new Exception( "ParseData() may only be called once" );
			}
			// The flag is set before parsing, so a second call throws even if the first parse
			// failed.
			_bParseCalled = true;

			return DoParseData( arrData, iStart );
		}

		public override string ToString()
		{
			return string.Format( "{0}, {1}", Codec, TrackPoint );
		}
	}
}
