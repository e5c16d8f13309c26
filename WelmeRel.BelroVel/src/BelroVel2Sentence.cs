using Privitix.Nmea;

namespace WelmeRel.BelroVel
{
	/// <summary>
	/// A message of the "*...#" dialect (see BelroVel2Parser): comma separated fields, the unit ID in field 1.
	/// </summary>
	public class BelroVel2Sentence : Sentence
	{
		public BelroVel2Sentence(byte[] arrData)
			: base(arrData, new char[] { ',' }, new string[] { "#" })
		{
		}

		/// <summary>
		/// The unit ID (IMEI)
		/// </summary>
		public string ID
		{
			get
			{
				string strID = GetField(1);
				return strID != null ? strID.Trim() : null;
			}
		}
	}
}
