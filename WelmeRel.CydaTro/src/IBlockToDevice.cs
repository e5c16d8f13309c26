namespace WelmeRel.CydaTro
{
	/// <summary>
	/// Lets CydaTro queue outgoing device data while blocked and send it on flush.
	/// </summary>
	public interface IBlockToDevice
	{
		/// <summary>
		/// Tells the CydaTro implementation to start blocking and queue data that should be sent to a device
		/// </summary>
		bool BlockToDevice
		{
			get;
			set;
		}

		/// <summary>
		/// Tells CydaTro implementation to send all queued data to a device, due to the sent out flush token
		/// </summary>
		void FlushToDevice();

	}
}
