/*
 * Builds the outgoing form of a C61 transmission: an ASCII header 'C61,<time>,config,<port>,'
 * followed directly by the binary payload. The result is passed to the base builder together with
 * the package flag and IMEI.
 */
using System;
using System.Text;

namespace WelmeRel.Jalneria
{
	public class Jalneria2TransmissionBuilder : Jalneria2Builder
	{
		public Jalneria2TransmissionBuilder(
			string strPackageFlag,
			string strImei,
			DateTime dtRequest,
			int iPort,
			byte[] arrPayload
			)
			: base(strPackageFlag, strImei, m_GetData(dtRequest, iPort, arrPayload))
		{
		}

		private static byte[] m_GetData(DateTime dtRequest, int iPort, byte[] arrPayload)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("C61,");
			// The time is written as given, with no conversion to UTC.
			sb.Append(dtRequest.ToString("yyyyMMddHHmmss"));
			sb.Append(",config,");
			sb.Append(iPort);
			sb.Append(",");

			byte[] arrTemp = Encoding.ASCII.GetBytes(sb.ToString());

			byte[] data = new byte[arrTemp.Length + arrPayload.Length];
			Buffer.BlockCopy(arrTemp, 0, data, 0, arrTemp.Length);
			Buffer.BlockCopy(arrPayload, 0, data, arrTemp.Length, arrPayload.Length);


			return data;
		}
	}
}
