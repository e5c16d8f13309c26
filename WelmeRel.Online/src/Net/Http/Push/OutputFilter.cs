namespace WelmeRel.Online.Net.Http.Push
{
	/// <summary>
	/// Defines a output filter that decides what to send to the client
	/// </summary>
	public abstract class OutputFilter
	{
		/// <summary>
		/// Indicates if the passed object should be accepted (forwarded) to the underlying connection
		/// </summary>
		/// <param name="connection">connection the message would be forwarded to</param>
		/// <param name="message">the message being filtered</param>
		/// <returns></returns>
		public abstract bool Accept(PushConnection connection, IPushMessage message);
	}
}
