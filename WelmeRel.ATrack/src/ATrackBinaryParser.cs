/*
 * Decodes ATrack binary messages. Static helpers read big-endian integers, text and timestamps
 * from byte arrays, and a stateful parser gathers incoming bytes in a 4096-byte circular buffer.
 * Write appends data; UnitID and NextReport both run _ParseUnitID first, which finds the '@'
 * start, reads the 16-byte header and records whether the whole message is buffered. NextReport
 * then skips the header once per message and returns one report per call, choosing the report kind
 * from the second prefix byte. When the whole message has been consumed, the per-message state is
 * cleared so the next header can be parsed; Reset clears it along with the buffer.
 */
using System;

using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Buffer;

namespace WelmeRel.ATrack
{
	public class ATrackBinaryParser
		:
		IPoolParser
	{
		public enum TimeType { NotDetermined, UnixTime, LongTime }

		/// <summary>
		/// Decodes the same bytes both ways and picks whichever lands closer to the current UTC
		/// time; if either decode throws, e.g. on a month byte of 13 or too few bytes, UnixTime is
		/// used.
		/// </summary>
		public static TimeType DetectTimeType(byte[] arrData, int iStartIndex)
		{
			TimeType type = TimeType.NotDetermined;

			try
			{
				DateTime dt1 = ATrackBinaryParser.ParseUnixTime(arrData, iStartIndex);

				DateTime dt2 = ATrackBinaryParser.ParseLongTime(arrData, iStartIndex);

				TimeSpan ts1 = dt1 - DateTime.UtcNow;

				TimeSpan ts2 = dt2 - DateTime.UtcNow;

				type = Math.Abs(ts1.TotalSeconds) < Math.Abs(ts2.TotalSeconds) ? ATrackBinaryParser.TimeType.UnixTime : ATrackBinaryParser.TimeType.LongTime;
			}
			catch (Exception)
			{
				type = ATrackBinaryParser.TimeType.UnixTime;
			}

			return type;
		}

		/// <summary>
		/// Reads seven bytes: a big-endian two-byte year, then single bytes for month, day, hour,
		/// minute and second; out-of-range parts make DateTime throw ArgumentOutOfRangeException.
		/// </summary>
		public static DateTime ParseLongTime(byte[] arrData, int iStartIndex)
		{
			return new DateTime(
				ATrackBinaryParser.ParseUInt16(arrData, iStartIndex),
				(int)arrData[iStartIndex + 2],
				(int)arrData[iStartIndex + 3],
				(int)arrData[iStartIndex + 4],
				(int)arrData[iStartIndex + 5],
				(int)arrData[iStartIndex + 6],
				DateTimeKind.Utc);
		}
		
		/// <summary>
		/// Returns null when the first byte is zero; otherwise ASCII text up to the first zero
		/// byte, at most 16 bytes and never past the array end.
		/// </summary>
		public static string ParseBinaryString(byte[] arrData, int iStartIndex)
		{
			string str = null;

			// if the first value in the string is zero, return null string
			if( arrData[iStartIndex + 0] == 0 ) return str;

			int i = 0;

			for( ; i < 16 && iStartIndex + i < arrData.Length; i++ )
			{
				if( arrData[iStartIndex + i] == 0 ) break;
			}

			str = System.Text.Encoding.ASCII.GetString( arrData, iStartIndex, i );

			return str;
		}

		/// <summary>
		/// True as soon as any byte is from 1 to 9 or above 128; zero and exactly 128 never count,
		/// and an empty array gives false.
		/// </summary>
		public static bool IsBinaryProtocol(byte[] arrData)
		{
			bool bRetVal = false;
			foreach(byte b in arrData)
			{
                if ((b < 10 && b > 0) || b > 128)
				{
					bRetVal = true;
					break;
				}
			}
			return bRetVal;
		}


		/// <summary>
		/// Converts two bytes starting at <code>iStartIndex</code> into an <code>int</code>,<br></br>
		/// by respecting the endian type of the system.<br></br>
		/// </summary>
		/// <param name="iStartIndex">Index to the first of the two bytes.</param>
		/// <returns>Resulting int.</returns>
		public static int ParseUInt16(byte[] arrData, int iStartIndex)
		{
            // On little-endian hosts the two bytes are reversed in the caller's array, read, then
            // reversed back, so the array ends as it began; 0x01 0x2C gives 300.
            if( BitConverter.IsLittleEndian ) Array.Reverse( arrData, iStartIndex, 2 );

            int iValue = BitConverter.ToUInt16( arrData, iStartIndex );

            if( BitConverter.IsLittleEndian ) Array.Reverse( arrData, iStartIndex, 2 );

            return iValue;
		}

        /// <summary>
        /// Same reversal pattern as ParseUInt16 but signed, so 0xFF 0xFE gives -2.
        /// </summary>
        public static int ParseInt16(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(arrData, iStartIndex, 2);

            int iValue = BitConverter.ToInt16(arrData, iStartIndex);

            if (BitConverter.IsLittleEndian) Array.Reverse(arrData, iStartIndex, 2);

            return iValue;
        }

		public static DateTime ParseUnixTime(byte[] arrData, int iStartIndex)
		{
			// Big-endian seconds since the Unix epoch; a uint cannot be negative, so no result
			// falls before the epoch.
			uint uiDateTime = ATrackBinaryParser.ParseUInt32(arrData, iStartIndex);

			// add it to the epoch (TimeStamp starts at epoch)
			return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(uiDateTime);
		}

        public static int ParseInt32(byte[] arrData, int iStartIndex)
        {
            if (BitConverter.IsLittleEndian) Array.Reverse(arrData, iStartIndex, 4);

            int iValue = BitConverter.ToInt32(arrData, iStartIndex);

            if (BitConverter.IsLittleEndian) Array.Reverse(arrData, iStartIndex, 4);

            return iValue;
        }

        /// <summary>
        /// Converts four bytes starting at <code>iStartIndex</code> into an <code>uint</code>,<br></br>
        /// by respecting the endian type of the system.<br></br>
        /// </summary>
        /// <param name="iStartIndex">Index to the first of the four bytes.</param>
        /// <returns>Resulting uint.</returns>
        public static uint ParseUInt32(byte[] arrData, int iStartIndex)
        {
            if( BitConverter.IsLittleEndian ) Array.Reverse( arrData, iStartIndex, 4 );

            uint uiValue = BitConverter.ToUInt32( arrData, iStartIndex );

            if( BitConverter.IsLittleEndian ) Array.Reverse( arrData, iStartIndex, 4 );

            return uiValue;
        }

        public static ulong ParseUInt64(byte[] arrData, int iStartIndex)
        {
            if ( BitConverter.IsLittleEndian) Array.Reverse( arrData, iStartIndex, 8 );

            ulong ulValue = BitConverter.ToUInt64( arrData, iStartIndex );

            if (BitConverter.IsLittleEndian) Array.Reverse(arrData, iStartIndex, 8);

            return ulValue;
        }

        #region IPoolParser Members

        /// <summary>
        /// Runs header parsing first, so reading it can throw the same FormatExceptions; null until
        /// a header has been parsed.
        /// </summary>
        public string UnitID
        {
            get
            {
                _ParseUnitID();

                return _strUnitID;
            }
        }

        /// <summary>
        /// Does nothing once a full message is marked received, so each header is read only once.
        /// More than 16 buffered bytes are enough to parse the header, 2 to 16 bytes throw, and a
        /// single byte waits for more data.
        /// </summary>
        private void _ParseUnitID()
        {
            // only try to parse the unit id, if it has not yet been found
            if( !_bMessageReceived && _cirBuf.UsedLength > 0 )
            {
                //-- find the start of the report ('@')
                int iPointerStart = _cirBuf.FindData( 0x40 );

                // if data was found, seek to it's position
                if( iPointerStart > 0 ) _cirBuf.Seek( iPointerStart );

                // if the message still did not start with a @, throw an exception
                if( iPointerStart == -1 )
                {
                    throw new System.FormatException( "Message did not start with @" );
                }

                // if enough data has been received, parse the header
                if( _cirBuf.UsedLength > 16 )
                {
                    // Length field at offset 4: a value of 100 means a 106-byte message, so
                    // exactly 106 buffered bytes complete it, more bytes throw, and fewer set the
                    // too-short flag.
                    _iLength = ATrackBinaryParser.ParseUInt16( _cirBuf.Peek(4,2), 0 );

                    // 6 = message prefix + length

                    if( _iLength + 6 == _cirBuf.UsedLength )
                    {
                        _bMessageReceived = true;
                    }
                    else if( _iLength + 6 < _cirBuf.UsedLength )
                    {
                        throw new System.FormatException( "Message has invalid length" );
                    }
                    else
                    {
                        _bMessageToShort = true;
                    }

                    byte[] arrHeader = _cirBuf.Peek( 0, 16 );

                    //get prefix
                    _prefix = _cirBuf.Peek(0, 2);

                    // Sequence id at offset 6, and an 8-byte big-endian unit id at offset 8 kept
                    // as decimal text.
                    _iSeqID = ATrackBinaryParser.ParseUInt16( arrHeader, 6 );
                    _strUnitID = ATrackBinaryParser.ParseUInt64( arrHeader, 8 ).ToString();
                }
                else if( _cirBuf.UsedLength > 1 )
                {
                    throw new System.FormatException( "Message has invalid length" );
                }
            }
        }

        public int SeqID
        {
            get { return _iSeqID; }
        }

        /// <summary>
        /// Null writes nothing and returns 0; data that would overflow the 4096-byte buffer is
        /// rejected whole, before any of it is written.
        /// </summary>
        public int Write( byte[] arrData )
		{
			if( arrData == null ) return 0;

			// check for buffer overrun
			if( arrData.Length + _cirBuf.UsedLength > _cirBuf.Length )
			{
				throw new System.FormatException( "Buffer overrun." );
			}

			_cirBuf.Write( arrData );

			return arrData.Length;
		}

		public void Reset()
		{
            // Leaves _strUnitID, _iSeqID and _format untouched, so UnitID and SeqID keep the last
            // header's values.
            _cirBuf.Reset();
            _bMessageReceived = false;
            _bHeaderRead = false;
            _iLength = -1;
            _prefix = null;
            _iPosition = 0;
            _bMessageToShort = false;
		}

        public byte[] ReadBuffer()
        {
            return _cirBuf.Read( _cirBuf.UsedLength );
        }

		public void SetReportFormat( ReportFormat format )
		{
			_format = format;
		}

        /// <summary>
        /// Returns null when no complete message is buffered, or when the prefix selects neither
        /// report kind.
        /// </summary>
        public ATrackBinaryReport NextReport()
        {
            ATrackBinaryReport atreport = null;

            _ParseUnitID();

            // With the check on, a partial message throws here instead of waiting for more data.
            if (LengthCheckEnabled && _bMessageToShort) throw new System.FormatException("Message has invalid length");

            if( _bMessageReceived && _cirBuf.UsedLength > 0 )
            {
                if( !_bHeaderRead )
                {
                    // Skips the 16-byte header once per message; _iPosition counts the bytes
                    // consumed from the message start.
                    _cirBuf.Seek( 16 );
                    _iPosition = 16;
                    _bHeaderRead = true;
                }

                int iReportLength = 0;

                if( _prefix != null && _prefix[1] == (byte)'G' )
                {
                    // The body is the message minus the header: length + 6 - 16 = length - 10, so
                    // a length of 100 gives a 90-byte report.
                    byte[] arr = _cirBuf.Peek( 0, _iLength - 10 );

                    atreport = new ATrackBinaryFMReport( arr );

                    iReportLength = atreport.ReportLength;
                }
                else if( _prefix != null && _prefix[1] == (byte)'P' )
                {
                    // The report is given every remaining byte, and its ReportLength says how many
                    // it used, so several reports can follow in one message.
                    byte[] arr = _cirBuf.Peek( 0, _cirBuf.UsedLength );

                    atreport = new ATrackBinaryReport( arr, _format );

                    iReportLength = atreport.ReportLength;
                }
                else
                {
                    // Any other prefix has its body skipped, and null is returned.
                    iReportLength = _iLength - 10;
                }

                _cirBuf.Seek( iReportLength );
                _iPosition += iReportLength;

                // Fewer than 4 trailing bytes are counted as consumed and discarded.
                if (_cirBuf.UsedLength < 4)
                {
                    _iPosition += _cirBuf.UsedLength;
                    _cirBuf.Reset();
                }
            }
            // Position reaches length + 6 once the whole message is consumed; clearing these
            // fields makes the next call parse a new header.
            if (_iPosition - 6 == _iLength)
            {
                _bMessageReceived = false;
                _bHeaderRead = false;
                _iLength = -1;
                _prefix = null;
                _iPosition = 0;
            }

            return atreport;
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// Fixed 4096-byte capacity, which Write checks before appending.
        /// </summary>
        private Circular _cirBuf = new Circular(4096);

        private string _strUnitID = null;

        private int _iSeqID = -1;

        /// <summary>
        /// -1 means no header has been parsed for the current message.
        /// </summary>
        private int _iLength = -1;

        /// <summary>
        /// First two header bytes; the second, 'G' or 'P', picks the report kind in NextReport.
        /// </summary>
        private byte[] _prefix = null;

        // points to start of next position
        private int _iPosition = 0;

        private bool _bMessageReceived = false;
        private bool _bHeaderRead = false;

        /// <summary>
        /// Public and on by default; decides whether NextReport throws on a partial message.
        /// </summary>
        public bool LengthCheckEnabled = true;
        private bool _bMessageToShort = false;

        /// <summary>
        /// Passed to each 'P' report; null until SetReportFormat is called.
        /// </summary>
        private ReportFormat _format = null;
        #endregion
	}
}
