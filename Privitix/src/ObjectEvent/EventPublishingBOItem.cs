/*
 * Before the base removal, signals a remove event carrying this item's ID, then calls
 * UnsubscribeAll on it.
 */
using Privitix.DAO;

namespace Privitix.ObjectEvent
{
	public abstract class EventPublishingBOItem : BOItem, IPublisher
	{
		public override void Remove()
		{
			ObjectEventManager oem = new ObjectEventManager();
			oem.Signal(this, OBJECT_EVENT_OPERATION_REMOVE, ID);
			oem.UnsubscribeAll(this);
			base.Remove();
		}
	}
}
