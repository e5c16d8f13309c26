/*
 * Wraps one raw legacy frame and reads its fields at fixed offsets on demand: two ASCII prefix
 * bytes, a 16-bit length at 2, the ID from offset 4, the 16-bit command at 11, data from 13, and a
 * 16-bit CRC four bytes from the end. ToString builds a readable form once and caches it in
 * m_strToString.
 */
using System;
using System.Text;
using Privitix.Nmea;

namespace WelmeRel.Jalneria
{
	public class JalneriaTcpSentence : Sentence
	{
		#region Attributes -------------------------------
		byte[] m_arrData = null;
		#endregion

		String m_strToString = null;

		#region Constructors ------------------------------
		internal JalneriaTcpSentence(byte[] arrData)
			: base(arrData, true)
		{
			m_arrData = arrData;
		}
		#endregion

		#region Properties --------------------------------
		public string Prefix
		{
			get { return System.Text.Encoding.ASCII.GetString(m_arrData, 0, 2); }
		}

		public string ID
		{
			get { return JalneriaTcpParser.ParseJalneriaID(m_arrData, 4); }
		}

		public int Command
		{
			get { return JalneriaTcpParser.ParseJalneriaUint16(m_arrData, 11); }
		}

		public byte[] Data
		{
			get
			{
				byte[] arrData = null;
				// Data excludes the 13 header bytes and the last 4, so a 20-byte frame yields 3
				// data bytes at offsets 13 to 15. Frames of 17 bytes or fewer give null, not an
				// empty array.
				if (m_arrData.Length > 17)
				{
					arrData = new byte[m_arrData.Length - 17];
					Array.Copy(m_arrData, 13, arrData, 0, m_arrData.Length - 17);
				}
				return arrData;
			}
		}
		#endregion
		#region Methods -----------------------------------
		public override string ToString()
		{
			if( m_strToString == null )
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(Prefix);
				sb.Append("<L:");
				sb.Append(JalneriaTcpParser.ParseJalneriaUint16( m_arrData, 2 ));
				sb.Append(">");
				sb.Append("<ID:");
				sb.Append(ID);
				sb.Append(">");
				sb.Append("<0x");
				sb.Append(Command.ToString("X").PadLeft(4, '0'));
				sb.Append(">");
				byte[] data = Data;
				if( data != null )
				{
					sb.Append("<Data:");
					// Data of the report command 0x9955 is shown as ASCII text. Any other data is
					// shown as two-digit hex bytes separated by spaces, such as 0A FF.
					if (Command == 0x9955)
					{
						//this is a text message
						sb.Append(System.Text.Encoding.ASCII.GetString(data));
						sb.Append(">");
					}
					else 
					{
						//this is (propably a binary container)
						//presenting all bytes as hex values
						for( int i = 0; i < data.Length; i++ )
						{
							if( i > 0 )
							{
								sb.Append(" ");
							}
							sb.Append( data[ i ].ToString( "X" ).PadLeft( 2, '0' ) );
						}
						sb.Append(">");
					}
				}
				sb.Append("<CRC:0x");
				sb.Append(JalneriaTcpParser.ParseJalneriaUint16( m_arrData, m_arrData.Length - 4 ).ToString( "X" ).PadLeft(4, '0'));
				sb.Append(">");

				m_strToString = sb.ToString();
			}

			return m_strToString;
		}
		#endregion
	}
}
