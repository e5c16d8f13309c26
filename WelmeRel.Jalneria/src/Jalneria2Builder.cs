using System;
using System.Collections.Generic;
using System.Text;

namespace WelmeRel.Jalneria
{
	/// <summary>
	/// Builds a generation-two frame for the device: "@@", the package flag, the length, ",IMEI,",
	/// the data, '*', the checksum as two upper-case hex digits and CR LF. The length counts the
	/// bytes from the first comma to the final LF; the checksum is the low byte of the sum of all
	/// bytes up to and including '*'.
	/// </summary>
	public class Jalneria2Builder
	{
		private byte[] m_arrFrame = null;

		public Jalneria2Builder(string strPackageFlag, string strImei, string strData)
			: this(strPackageFlag, strImei, Encoding.ASCII.GetBytes(strData))
		{
		}

		/// <summary>
		/// The data is copied as it is, so binary payloads pass unchanged.
		/// </summary>
		public Jalneria2Builder(string strPackageFlag, string strImei, byte[] arrData)
		{
			byte[] arrImei = Encoding.ASCII.GetBytes("," + strImei + ",");
			// Comma, IMEI, comma, data, '*', two checksum digits, CR LF.
			int iLength = arrImei.Length + arrData.Length + 5;

			List<byte> listFrame = new List<byte>();
			listFrame.AddRange(Encoding.ASCII.GetBytes("@@" + strPackageFlag + iLength.ToString(System.Globalization.CultureInfo.InvariantCulture)));
			listFrame.AddRange(arrImei);
			listFrame.AddRange(arrData);
			listFrame.Add((byte)'*');

			int iSum = 0;
			foreach (byte b in listFrame)
				iSum += b;
			listFrame.AddRange(Encoding.ASCII.GetBytes((iSum & 0xFF).ToString("X2")));
			listFrame.Add(0x0D);
			listFrame.Add(0x0A);

			m_arrFrame = listFrame.ToArray();
		}

		public byte[] ToByteArray()
		{
			return m_arrFrame;
		}

		public override string ToString()
		{
			return Encoding.ASCII.GetString(m_arrFrame);
		}
	}
}
