using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// class to build a check sms configuration command that will be sent to the NMEA source.
  /// </summary>
  public class CheckSmsConfigurationCmdBuilder : FRCMD
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CheckSmsConfigurationCmdBuilder"/> class.
    /// </summary>
    public CheckSmsConfigurationCmdBuilder () : base (null, "_CheckSmsConfiguration", 0)
    {
    }
  }
}
