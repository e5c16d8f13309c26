/*
 * Track point modification status: unchanged, modified, deleted or Freak.
 */
namespace WelmeRel.Online.PostProcessing
{
    public enum TPModificationStatus
    {
        Unchanged = 0,
        Modified = 1,
        Deleted = 2,
        Freak = 3
    }
}
