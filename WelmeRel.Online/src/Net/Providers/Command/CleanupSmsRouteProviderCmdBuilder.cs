using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Class to build a cleanup sms router provider command that will be sent to the NMEA source.
  /// </summary>
  public class CleanupSmsRouteProviderCmdBuilder : FRCMD
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CleanupSmsRouteProviderCmdBuilder"/> class.
    /// </summary>
    /// <param name="iProviderID">The provider ID.</param>
    /// <param name="route">The send route.</param>
    public CleanupSmsRouteProviderCmdBuilder (int iProviderID, ROUTE route) : base (null, "_CleanupSmsRouteProvider", new string[]{iProviderID.ToString ()})
    {
      // The route decides where this cleanup command is delivered.
      SetRoute (route);
    }
  }
}
