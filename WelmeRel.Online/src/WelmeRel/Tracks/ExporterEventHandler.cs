/*
 * Event handler signature: a sender plus ExporterEventArgs, returning nothing.
 */
namespace WelmeRel.Tracks
{
    public delegate void ExporterEventHandler(object sender, ExporterEventArgs e);
}
