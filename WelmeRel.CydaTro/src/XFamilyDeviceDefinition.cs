/*
 * Abstract base for X-family definitions such as X8. It fixes the default device password at
 * "0000" and declares password support. The command classes test for this type to pick their
 * X-family branch.
 */
using System;

using Privitix.Reflection;
using Privitix.Serialization;

using WelmeRel.Tracks;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command;

namespace WelmeRel.CydaTro
{
   /// <summary>
   /// Not a Loadable.
   /// </summary>
   public abstract class XFamilyDeviceDefinition : IntelliTracDeviceDefinition
   {
      protected XFamilyDeviceDefinition()
      {
      }

      [Serialize]
      public override String DefaultDevicePassword { get { return "0000"; } }

      [Serialize]
      public override Boolean SupportsDevicePassword { get { return true; } }
   }
}
