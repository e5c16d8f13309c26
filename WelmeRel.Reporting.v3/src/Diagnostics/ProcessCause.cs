/*
 * Declares three named values: Dirty, Unprocessed and Modified.
 */
namespace WelmeRel.Reporting.v3.Diagnostics
{
    public enum ProcessCause
    {
        Dirty,
        Unprocessed,
        Modified
    }

}
