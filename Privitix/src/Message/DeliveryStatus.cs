/*
 * Delivery states with explicit values that skip 4; keep existing values fixed when adding states.
 */
namespace Privitix.Message
{
    public enum DeliveryStatus
    {
        Unknown = 0,
        Queued = 1,
        Delivered = 2,
        PermanentFailure = 3,
        Pending = 5,
        QueuedRequiresAck = 6
    }
}
