namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Thrown when no channel is available for sending notification.
    /// </summary>
	public class NoChannelNotifierException : EventException
	{
		#region Constructor(s)
		/// <summary>
		/// Instantiates a new instance of the <see cref="NoChannelNotifierException"/> class.
		/// </summary>
		/// <param name="strMessage">The text that describes the error.</param>
		public NoChannelNotifierException(string strMessage)
			: base(strMessage)
		{ }


		/// <summary>
		/// Instantiates a new instance of the <see cref="NoChannelNotifierException"/> class.
		/// </summary>
		/// <param name="strMessage">The text that describes the error.</param>
		/// <param name="strLangKey">Language key to localize message</param>
		public NoChannelNotifierException(string strMessage, string strLangKey)
			: base(strMessage, strLangKey) { }


		/// <summary>
		/// Instantiates a new instance of the <see cref="NoChannelNotifierException"/> class.
		/// </summary>
		/// <param name="strMessage">The text that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public NoChannelNotifierException(string strMessage, System.Exception innerException)
			: base(strMessage, innerException)
		{ }
		#endregion

	}
}
