using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Class to build a deleting email route provider command that will be sent to the NMEA source.
  /// </summary>
  public class DeleteEmailRouteProviderCmdBuilder : FRCMD
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DeleteEmailRouteProviderCmdBuilder"/> class.
    /// </summary>
    /// <param name="iProviderID">The message provider ID.</param>
    public DeleteEmailRouteProviderCmdBuilder (int iProviderID) : base (null, "_DeleteEmailRouteProvider", new string[]{iProviderID.ToString ()})
    {
    }
  }
}
