using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Class to build a deleting sms route provider command that will be sent to the NMEA source.
  /// </summary>
  public class DeleteSmsRouteProviderCmdBuilder : FRCMD
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteSmsRouteProviderCmdBuilder"/> class.
    /// </summary>
    /// <param name="iProviderID">The Provider's ID.</param>
    public DeleteSmsRouteProviderCmdBuilder (int iProviderID) : base (null, "_DeleteSmsRouteProvider", new string[]{iProviderID.ToString ()})
    {
    }
  }
}
