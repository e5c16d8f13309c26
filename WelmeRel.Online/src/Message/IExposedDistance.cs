/*
 * Exposes a current distance as a double that can be read and written.
 */
namespace WelmeRel.Online.Message
{
    public interface IExposedDistance
    {
        double CurrentDistance { get; set; }
    }
}
