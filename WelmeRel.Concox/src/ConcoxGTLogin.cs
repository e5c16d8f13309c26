/*
 * Parses login frames (protocol 0x01), taking the device IMEI from eight BCD bytes at offset 4.
 */
using System;

namespace WelmeRel.Concox
{
	public class ConcoxGTLogin : ConcoxGTBase
	{

		public ConcoxGTLogin(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsLogin(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x01 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				string strIMEI = ConcoxParser.ParseBCDString(package.Data, 4, 8);
				// Leading zeros are dropped, so "0123456789012345" becomes "123456789012345".
				SetIMEI(strIMEI.TrimStart('0'));
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
