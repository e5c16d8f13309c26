namespace Privitix.Message.Sms
{
	using Privitix.Message.DAO;
	using Privitix.Message.Sms.DAO;

	/// <summary>
	/// Manages the communication between the Message Center and the SMSC.
	/// </summary>
	public abstract class SmsProvider : MessageProvider
	{
	}
}
