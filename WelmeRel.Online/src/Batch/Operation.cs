/*
 * Kinds of batch operation, with Unknown set to -1, below the numbered range.
 */
namespace WelmeRel.Online.Batch
{
    public enum Operation
    {
        Unknown = -1,
        Properties = 0,
        EnableFeatures = 1,
        DisableFeatures = 2,
        Synchronize = 3
    }
}
