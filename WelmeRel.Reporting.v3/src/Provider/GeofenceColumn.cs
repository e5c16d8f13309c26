/*
 * Tracks the first and latest valid track point positions of the rows evaluated, and reports the
 * names of the application's geofences that hold one of them, chosen by CustomField. PeekEval runs
 * Eval for one extra row and then puts both positions back, so a preview leaves the column
 * unchanged. Flush returns the same value as Peek and then clears both positions for the next
 * group. SaveState writes the two positions as four doubles, first then current, with 0.0 for a
 * missing one, and RestoreState reads them back in that order.
 */
using Privitix.Web.UI;
using System;
using System.Text;
using WelmeRel.Online.Geofence;
using Privitix.Geo;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Message;

namespace WelmeRel.Reporting.v3.Provider
{
  [Loadable(Installable = false)]
  public class GeofenceColumn : Column
  {
    /// <summary>
    /// Latest valid position seen since the last Flush or Reset; used when CustomField is "Stop".
    /// </summary>
    private Position m_posCurrent;
    /// <summary>
    /// First valid position since the last Flush or Reset; once set, it is left alone until
    /// cleared.
    /// </summary>
    private Position m_posFirst;

    public GeofenceColumn()
    {
    }

    public GeofenceColumn(string strName, string strDescription, string strSamplingMode, DataField dataField)
      : base(strName, strDescription, dataField)
    {
      // Stored through the CustomField setter; the getter later turns anything but "Stop" into
      // "Start".
      CustomField = strSamplingMode;
    }

    protected override void DoEval(DataFieldResolver fncItemValueProvider)
    {
      if (this.Context == null)
        throw new InvalidOperationException("Column.Context is not set before call to Eval()");

      // Unlike GeocoderColumn, the track point is read through the column's own DataField.
      TrackPoint tp = fncItemValueProvider.Invoke(DataField) as TrackPoint;
      if (tp != null && tp.Valid)
      {
        if (m_posFirst == null)
          m_posFirst = tp.Position;
        m_posCurrent = tp.Position;
      }
    }

    public override object PeekEval(DataFieldResolver fncItemvalueProvider)
    {
      Position posFirstTemp = m_posFirst;
      Position posCurrentTemp = m_posCurrent;

      //Eval sets fields
      Eval(fncItemvalueProvider);
      object o = Peek();

      // Puts the saved positions back so that the extra row seen by Eval does not count toward the
      // real result.
      m_posFirst = posFirstTemp;
      m_posCurrent = posCurrentTemp;

      return o;
    }

    public override object Flush()
    {
      object objRetVal = Peek();
      m_posCurrent = null;
      m_posFirst = null;
      return objRetVal;
    }

    public override object Peek()
    {
      string strRetVal = null;
      // CustomField only ever returns "Start" or "Stop", so this picks the first position for
      // "Start" and the latest one otherwise; a null position gives null.
      if (String.Compare(CustomField, "Start", StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        strRetVal = ResolveGeofence(m_posFirst);
      }
      else
      {
        strRetVal = ResolveGeofence(m_posCurrent);
      }
      
      return strRetVal;
    }

    public override void Reset()
    {
      m_posCurrent = null;
      m_posFirst = null;
    }
    
    private string ResolveGeofence(Position pos)
    {
      string strRetVal = null;
      if (pos != null)
      {
        // strRetVal is still null here, so the builder starts empty.
        StringBuilder sb = new StringBuilder(strRetVal);
        // Names of all geofences of the application holding the position are joined with commas;
        // none gives null.
        foreach (GeofenceBag geo in GeofenceCache.GetGeofenceCache().FindByApplication(pos, Context.ApplicationID))
        {
          sb.Append(geo.Name + ",");
        }
        if (sb.Length > 0)
        {
          // Drops the trailing comma.
          sb.Length = sb.Length - 1;
          strRetVal = sb.ToString();
        }
      }
      return strRetVal;
    }

    public override Type[] InputTypes
    {
      get { return new Type[] { typeof(TrackPoint) }; }
    }

    public override Type OutputType
    {
      get { return typeof(string); }
    }

    public override string TypeDisplayName
    {
      get
      {
        return "Geofence";
      }
    }

    [UIProperty(DefaultValue = "Start", Kind = UIPropertyAttribute.ControlKind.DropDownList, Values = new string [] { "Start", "Stop" })]
    public override string CustomField
    {
      get
      {
        // Any value other than exactly "Stop", null included, is read as "Start".
        return base.CustomField == "Stop" ? "Stop" : "Start";
      }
      set
      {
        base.CustomField = value;
      }
    }

    public override object SaveState()
    {
      return new object[] { m_posFirst != null ? m_posFirst.Longitude : 0.0, m_posFirst != null ? m_posFirst.Latitude : 0.0,
             m_posCurrent != null ? m_posCurrent.Longitude : 0.0, m_posCurrent != null ? m_posCurrent.Latitude : 0.0 };
    }

    public override void RestoreState(object oState)
    {
      object[] states = oState as object[];
      // A state that is not an array, or has any other length, leaves the current positions as
      // they are.
      if (states != null && states.Length == 4)
      {
        if (states[0] is double && states[1] is double)
        {
          double lonf = (double)states[0];
          double latf = (double)states[1];
          // Zero coordinates are read as no position, as SaveState writes 0.0 for null.
          if (latf != 0 && lonf != 0)
            m_posFirst = new Position(lonf, latf);
        }
        if (states[2] is double && states[3] is double)
        {
          double lonc = (double)states[2];
          double latc = (double)states[3];
          // A zero coordinate keeps whatever position was already held rather than clearing it.
          if (latc != 0 && lonc != 0)
            m_posCurrent = new Position(lonc, latc);
        }
      }  
    }
  }
}
