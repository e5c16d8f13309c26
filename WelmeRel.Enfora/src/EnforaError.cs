using System;

namespace WelmeRel.Enfora
{
	/// <summary>
	/// Error message of the device (command type CommandError), e.g. a NAK of a command; the text
	/// after the header, if any, is the error.
	/// </summary>
	public class EnforaError : EnforaMessage
	{
		private string m_strError = null;

		/// <summary>
		/// .ctor
		/// </summary>
		/// <param name="arrData"></param>
		public EnforaError(byte[] arrData) : base(arrData)
		{
		}

		public static bool IsError(byte[] arrData)
		{
			return arrData != null && arrData.Length > 3 && (CommandType)arrData[0x2] == CommandType.CommandError;
		}

		protected override void Parse(byte[] arrData)
		{
			base.Parse(arrData);
			m_strError = (arrData.Length > 4) ? EnforaParser.ParseString(arrData, 4, 0).Trim('\0', ' ') : string.Empty;
		}

		public override string ToString()
		{
			return string.Format("Error: {0}", m_strError);
		}
	}
}
