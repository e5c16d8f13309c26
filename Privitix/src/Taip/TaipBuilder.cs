/*
 * Assembles outgoing Taip sentences on top of SentenceBuilder. Static helpers format the vehicle
 * ID, the time of day and signed coordinates as fixed-width text. The instance lets callers write
 * only field 1 (the data) and field 2 (the vehicle ID), and blocks the generic setters. Sentences
 * are framed with '>' before and '<' after, and the checksum is an XOR over the bytes up to the
 * first '*'.
 */
using System;
using Privitix.Nmea;
using Privitix.Geo;

namespace Privitix.Taip
{
    /// <summary>
    /// Summary description for TaipBuilder.
    /// </summary>
    public class TaipBuilder : SentenceBuilder
    {
		/// <summary>
		/// Cuts or pads a vehicle ID to exactly four characters after "ID=". Any "ID=" prefix found
		/// is stripped first, longer values keep their first four characters, and shorter ones are
		/// left-padded with zeros. For example, "ID=12" gives "ID=0012", "ABCDEF" gives "ID=ABCD",
		/// and null gives "ID=0000".
		/// </summary>
		public static string BuildTaipVehicleID(string strVehicleID)
		{
			string strRet = null;

			if(strVehicleID != null)
			{
				int iStart = strVehicleID.IndexOf("ID=");
				if(iStart != -1)
				{
					strVehicleID = strVehicleID.Substring(iStart + 3);
				}

				if(strVehicleID.Length > 4)
					strVehicleID = strVehicleID.Substring(0, 4);
				if(strVehicleID.Length < 4)
					strVehicleID = strVehicleID.PadLeft(4, '0');

				strRet = "ID=" + strVehicleID;
			}
			else
			{
				strRet = "ID=0000";
			}

			return strRet;
		}


		/// <summary>
		/// Builds an Taip time of day as a value between 00000 and 86399
		/// </summary>
		/// <param name="dtUTC">The GPS time</param>
		public static string BuildTaipTimeOfDay(DateTime dtUTC)
		{
			// Takes whole seconds since UTC midnight and drops any fraction, so 01:00:30.9 gives
			// 3630, then asks BuildNmeaInt for a five-digit field.
			string strField = BuildNmeaInt((int)dtUTC.TimeOfDay.TotalSeconds, 5);

			return strField;
		}

		/// <param name="dblDegrees">Degrees</param>
		/// <param name="iLeftPadding">Number of digits to the left of the comma</param>
		public static string BuildTaipCoordinate(double dblDegrees, int iLeftPadding)
		{
			// Formats the value with five decimals, then removes the decimal point; only
			// non-negative values get an explicit '+' added here.
			string strField = BuildNmeaDouble(dblDegrees, iLeftPadding, 5);

			strField = (dblDegrees >= 0 ? "+" : "") + strField.Replace(".", "");

			return strField;
		}


		public static string BuildTaipPosition(Position pos)
		{
			string strField = null;

			// Latitude is given two integer digits and longitude three, and a null position is
			// encoded as 0 for both.
			strField =			
				BuildTaipCoordinate(pos != null ? pos.Latitude : 0, 2) + 
				BuildTaipCoordinate(pos != null ? pos.Longitude : 0, 3);

			return strField;
		}

		public TaipBuilder()
		{
		}

		public void SetDataField(string strData)
		{
			base.SetField(1, strData);
		}

		public void SetVehicleID(string strVehicleID)
		{
			base.SetField(2, TaipBuilder.BuildTaipVehicleID(strVehicleID));
		}

		#region SentenceBuilder Members
		/// <summary>
		/// The generic setters throw so that fields are written only through SetDataField and
		/// SetVehicleID, which call the base SetField directly.
		/// </summary>
		public override void SetField(int iIndex, int iValue)
		{
			throw new NotImplementedException("Use SetDataField() or SetVehicleID() instead");
		}

		public override void SetField(int iIndex, string strValue)
		{
			throw new NotImplementedException("Use SetDataField() or SetVehicleID() instead");
		}

		/// <summary>
		/// This overload ignores its extra flag and reaches the base SetField, so subclasses can
		/// still write any field even though the public overrides throw.
		/// </summary>
		protected void SetField(int IIndex, string strValue, bool bDummy)
		{
			base.SetField(IIndex, strValue);
		}

		public override void SetLength(int iLength)
		{
			throw new NotImplementedException("Use SetDataField() or SetVehicleID() instead");
		}

		protected override Sentence CreateSentence(byte[] arrSentence)
		{
			return new TaipSentence(arrSentence);
		}

		protected override byte[] GetPrefix()
		{
			return new byte[] {(byte)'>'};
		}

		protected override byte[] GetPostfix()
		{
			return new byte[] {(byte)'<'};
		}

		/// <summary>
		/// Field 0, the command, gets no delimiter; every other field gets ';'.
		/// </summary>
		protected override byte[] GetDelimiter(int iFieldIndex)
		{
			switch(iFieldIndex)
			{
				case 0:
					return null;
				default:
					return new byte[] {(byte)';'};
			}
		}

		protected virtual bool IncludeAsterixInChecksum
		{
			get{ return true; }
		}

		/// <summary>
		/// XORs every byte up to the first '*', and the '*' itself as well when
		/// IncludeAsterixInChecksum is true (the default); bytes after it are ignored. For example,
		/// 0x41 0x42 '*' gives 0x41^0x42^0x2A = 0x29.
		/// </summary>
		protected override byte CalcChecksum(byte[] arrSentence)
		{
			byte bChecksum = 0;
			for(int i = 0; i < arrSentence.Length; i++)
			{
				if(arrSentence[i] == '*')
				{
					if(IncludeAsterixInChecksum)
					{
						bChecksum ^= arrSentence[i];
					}
					break;
				}
				bChecksum ^= arrSentence[i];
			}

			return bChecksum;
		}

		#endregion SentenceBuilder Members
	}
}
