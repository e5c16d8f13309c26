using System;
using System.Text;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroMsgPresentation : VelvoTroMsg
	{
		public VelvoTroMsgPresentation(byte[] arrMsg)
			: base(arrMsg)
		{
		}

		public static bool IsPresentation(byte[] arrMsg)
		{
			//	Byte 0: Length Of Frame
			//	Byte 1: CommandType

			//CONSTANT VALUE PRESENTATION = 50;
			return (arrMsg != null && arrMsg[1] == 50);
		}

		protected override void Parse(byte[] arrMsg)
		{
			try
			{
				// Shorter frames are skipped without error, leaving the unit ID unset. The 12
				// ASCII bytes from offset 8 form the unit ID.
				if (arrMsg.Length >= 20)
				{
					//	Byte 4-5: SequenceNumber
					//	Byte 6-7: Length of Data
					//	Byte 8-19: Unit Identification

					SetUnitID(Encoding.ASCII.GetString(arrMsg, 8, 12));
				}
			}
			catch (Exception ex)
			{
				throw new FormatException("Could not parse Presentation message", ex);
			}
		}
	}
}
