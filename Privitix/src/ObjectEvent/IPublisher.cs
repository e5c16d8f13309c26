using System;

namespace Privitix.ObjectEvent
{
	/// <summary>
	/// An entity that publishes a value to an ISubscriber.
	/// </summary>
	public interface IPublisher
	{
		/// <summary>
		/// The ID the ISubscriber will use to identify the publisher.
		/// <seealso cref="ISubscriber.ID"/>
		/// </summary>
		Int32 ID
		{
			// Subscribers use this ID to identify the publisher.
			get;
		}
	}
}
