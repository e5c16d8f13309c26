/*
 * Choices for concurrent updates: LastUpdateWins (0) or Optimistic (1).
 */
namespace Privitix.DAO
{
    public enum ConcurrencyOption
    {
        LastUpdateWins,
        Optimistic
    }
}
