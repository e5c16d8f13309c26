/*
 * Reuses DistanceColumn unchanged and shows as "Distance (Odometer)" in type listings; both
 * constructors pass straight to the base, so all other behaviour comes from DistanceColumn.
 */
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
  /// <summary>
  /// Only the display name differs from DistanceColumn.
  /// </summary>
  [Loadable(Installable = false)]
  public class OdometerColumn : DistanceColumn
  {
    public OdometerColumn()
    {
    }

    public OdometerColumn(string strName, string strDescription, DataField field) : base(strName, strDescription, field)
    {
    }

    public override string TypeDisplayName
    {
      get
      {
        return "Distance (Odometer)";
      }
    }
  }
}
