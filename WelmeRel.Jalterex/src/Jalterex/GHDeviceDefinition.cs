/*
 * Turns device-password support on and sets 0000 as the default password for every subclass that
 * does not override it; of the four shown, only GH1202 does.
 */
using System.Xml.Serialization;
using WelmeRel.Online.Directory;
using Privitix;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using System.Security.Cryptography.X509Certificates;
using WelmeRel.Online;

namespace WelmeRel.Jalterex
{
  /// <summary>
  /// Base class for GH1202/GH3000/GH4000/MH2000 device definition
  /// </summary>
  public abstract class GHDeviceDefinition : TelDeviceDefinition
  {
    [Serialize]
    public override bool SupportsDevicePassword {
      get { return true; }
    }

    [Serialize]
    public override string DefaultDevicePassword {
      get { return "0000"; }
    }
  }
}
