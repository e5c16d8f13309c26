using System;

namespace WelmeRel.Concox
{
	/// <summary>
	/// Parses protocol 0x10 reports, which carry the date and the GPS block only.
	/// </summary>
	public class ConcoxGT06Report10 : ConcoxGTBase
	{

		public ConcoxGT06Report10(ConcoxGTPackage package)
			: base(package)
		{ }

		public static bool IsReport10(ConcoxGTPackage package)
		{
			return (package == null) ? false : 0x10 == package.ProtocolNumber;
		}

		protected override void Parse(ConcoxGTPackage package)
		{
			try
			{
				ParseGpsInfo(package);
			}
			catch (Exception e)
			{
				throw new FormatException("Could not parse data", e);
			}
		}
	}
}
