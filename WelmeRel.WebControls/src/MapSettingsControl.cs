/*
 * Subclasses UserControlBase with no members of its own.
 */
using static Privitix.Localization.Language;
using Privitix.Web.UI;

namespace WelmeRel.WebControls
{
   public class MapSettingsControl : UserControlBase
   {
   }
}
