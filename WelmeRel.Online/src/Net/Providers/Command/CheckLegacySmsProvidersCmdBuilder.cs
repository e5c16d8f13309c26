using Privitix.Nmea;

namespace WelmeRel.Online.Net.Providers.Command
{
  /// <summary>
  /// Class to build a check legacy sms providers command that will be sent to the NMEA source.
  /// </summary>
  public class CheckLegacySmsProvidersCmdBuilder : FRCMD
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="CheckLegacySmsProvidersCmdBuilder"/> class.
    /// </summary>
    public CheckLegacySmsProvidersCmdBuilder () : base (null, "_CheckLegacySmsProviders", 0)
    {
    }
  }
}
