using System;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Modem identification message (API number ModemID, command type CommandModemID): the modem ID
	/// follows the header as text. It starts the device's session.
	/// </summary>
	public class EnforaModemID : EnforaMessage
	{
		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaModemID(byte[] arrData) : base(arrData)
		{
		}

		public static bool IsModemID(byte[] arrData)
		{
			bool bReturn = false;
			if (arrData != null && arrData.Length > 4)
			{
				ApiNumber api = (ApiNumber)EnforaParser.ParseInt16(arrData, 0x0);
				CommandType ct = (CommandType)arrData[0x2];
				if (ct == CommandType.CommandModemID && api == ApiNumber.ModemID)
					bReturn = true;
			}
			return bReturn;
		}

		protected override void Parse(byte[] arrData)
		{
			try
			{
				base.Parse(arrData);

				string strModemID = EnforaParser.ParseString(arrData, 4, 0).Trim('\0', ' ');
				SetModemID(strModemID.Length > 0 ? strModemID : null);
			}
			catch (FormatException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new FormatException("Could not parse ModemID message", ex);
			}
		}

		public override string ToString()
		{
			return string.Format("ModemID: {0}", ModemID);
		}
	}
}
