using System;

namespace WelmeRel.VelvoTro
{
	public class VelvoTroMsgKeepAlive : VelvoTroMsg
	{
		public VelvoTroMsgKeepAlive(byte[] arrMsg)
			: base(arrMsg)
		{
		}

		/// <summary>
		/// Command type 52. NextMsg creates no message object for this type.
		/// </summary>
		public static bool IsKeepAlive(byte[] arrMsg)
		{
			//	Byte 0: Length Of Frame
			//	Byte 1: CommandType

			//CONSTANT VALUE KEEP_ALIVE = 52;
			return (arrMsg != null && arrMsg[1] == 52);
		}

		/// <summary>
		/// Nothing in the keep-alive body is read.
		/// </summary>
		protected override void Parse(byte[] arrMsg)
		{
			//	Byte 4-5: SequenceNumber
			//	Byte 6-7: Length of Data
			//	Byte 8-9: Register Message Interval in Minutes
			//	Byte 10-11: Checksum
		}
	}
}
