/*
 * Age of reported data: NotAvailable 0, Old 1, Fresh 2.
 */
namespace Privitix.Taip
{
    public enum TaipAgeOfData
    {
        NotAvailable = 0,
        Old = 1,
        Fresh = 2
    }
}
