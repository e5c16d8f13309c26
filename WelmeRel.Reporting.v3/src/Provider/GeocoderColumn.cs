/*
 * Keeps the first and the latest valid track-point positions of a group and turns one of them into
 * an address component by reverse geocoding. A CustomField of "Start" selects the first position;
 * any other value, which defaults to "Stop", selects the latest. The DataField name is passed to
 * the geocoder and also picks which Location property is returned. The geocoder is looked up
 * lazily from the Context's application ID and is handed on to clones. Flush returns the address
 * and clears the positions. PeekEval evaluates one row without keeping its effect.
 */
using Privitix.Web.UI;
using System;
using System.Collections.Generic;
using Privitix.Geo.Geocoding;
using WelmeRel.Online.Geofence;
using Privitix.Geo;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Message;

namespace WelmeRel.Reporting.v3.Provider
{
  [Loadable(Installable=false)]
  public class GeocoderColumn : Column
  {
    private static Logger m_nlog = LogManager.GetCurrentClassLogger();
    private Position m_posFirst = null;
    private Position m_posCurrent = null;
    private bool m_bIsFirst = true;
    private Geocoder m_gc = null;
    private DataField m_dfTrackPoint = new DataField("TrackPoint", typeof(TrackPoint));

    public GeocoderColumn()
    {
    }

    public GeocoderColumn(string strName, string strDescription, string strCustomField, DataField dataField)
      : base(strName, strDescription, dataField)
    {
      CustomField = strCustomField;
    }

    protected override void DoEval(DataFieldResolver fncItemValueProvider)
    {

      // m_ResolveAddress needs Context.ApplicationID to obtain a geocoder, so evaluation fails at
      // once without a Context.
      if (Context == null)
        throw new InvalidOperationException("Column.Context is not set before call to Eval()");

      TrackPoint tp = fncItemValueProvider.Invoke(m_dfTrackPoint) as TrackPoint;
      // Missing or invalid points are skipped. m_posFirst is set only once per group, while
      // m_posCurrent follows every valid point.
      if (tp != null && tp.Valid)
      {
        if (m_posFirst == null)
          m_posFirst = tp.Position;
        m_posCurrent = tp.Position;
      }
    }

    public override object Flush()
    {
      object objRetVal = Peek();
      Reset();
      return objRetVal;
    }

    public override object PeekEval(DataFieldResolver fncItemvalueProvider)
    {
      // The three fields are backed up, Eval and Peek run, and then the fields are restored. The
      // returned address includes this row, but the group state is unchanged.
      Position posFirstBak = m_posFirst;
      Position posCurrentBak = m_posCurrent;
      bool bIsFirstBak = m_bIsFirst;

      Eval(fncItemvalueProvider);
      object o = Peek();

      m_bIsFirst = bIsFirstBak;
      m_posFirst = posFirstBak;
      m_posCurrent = posCurrentBak;

      return o;
    }

    public override object Peek()
    {
      string strRetVal = null;
      // The match is case-insensitive. If CustomField is "Start" but no first position exists,
      // this falls through to the current position.
      if (m_posFirst != null && String.Compare(CustomField, "Start", StringComparison.InvariantCultureIgnoreCase) == 0)
        strRetVal = m_ResolveAddress(m_posFirst);
      else if (m_posCurrent != null)
        strRetVal = m_ResolveAddress(m_posCurrent);
      return strRetVal;
    }

    public override void Reset()
    {
      m_bIsFirst = true;
      m_posCurrent = null;
      m_posFirst = null;
    }
    
    private string m_ResolveAddress(Position pos)
    {
      string strRetVal = null;
      
      // The geocoder is cached after the first lookup. Without a Context it stays null, and every
      // address resolves to null.
      if(m_gc == null && this.Context != null)
      {
        m_gc = GeocoderFactory.Factory.GetGeocoderByApplicationId(this.Context.ApplicationID);
      }

      if (m_gc != null && pos != null)
      {
        ReverseGeocodeResult grr = m_gc.ReverseGeocode(new List<Position>(new Position[] { pos }), this.DataField.Name);
        if (grr.Locations != null && grr.Locations.Count > 0)
        {
          Location l = grr.Locations[0];
          if (l != null)
          {
            // Only the first returned location is used. A DataField name outside these eight cases
            // yields null.
            switch(this.DataField.Name)
            {
              case "Address":
                strRetVal = l.FormattedResult;break;
              case "AdministrativeAreaName":
                strRetVal = l.AdministrativeAreaName; break;
              case "CityName":
                strRetVal = l.CityName; break;
              case "CountryName":
                strRetVal = l.CountryName; break;
              case "PointOfInterest":
                strRetVal = l.PointOfInterest; break;
              case "PostalCodeNumber":
                strRetVal = l.PostalCodeNumber; break;
              case "StreetName":
                strRetVal = l.StreetName; break;
              case "SubAdministrativeAreaName":
                strRetVal = l.SubAdministrativeAreaName; break;
            }
          }
          
        }
      }
      return strRetVal;
    }

    public override object SaveState()
    {
      // A missing position is saved as a pair of 0.0 values.
      return new object[] { m_bIsFirst, m_posFirst != null ? m_posFirst.Longitude : 0.0, m_posFirst != null ? m_posFirst.Latitude : 0.0,
             m_posCurrent != null ? m_posCurrent.Longitude : 0.0, m_posCurrent != null ? m_posCurrent.Latitude : 0.0 };
    }

    public override void RestoreState(object oState)
    {
      object[] states = oState as object[];
      if (states != null && states.Length == 5)
      {
        if (states[0] is bool)
          m_bIsFirst = (bool)states[0];
        if (states[1] is double && states[2] is double)
        {
          double lonf = (double)states[1];
          double latf = (double)states[2];

          // A zero in either coordinate is read as the no-position marker, and the field then
          // keeps its current value.
          if (latf != 0 && lonf != 0)
            m_posFirst = new Position(lonf, latf);
        }
        if (states[3] is double && states[4] is double)
        {
          double lonc = (double)states[3];
          double latc = (double)states[4];
          if (latc != 0 && lonc != 0)
            m_posCurrent = new Position(lonc, latc);
        }
      }
    }

    [UIProperty(DefaultValue = "Stop", Kind = UIPropertyAttribute.ControlKind.DropDownList, Label="", Values = new string [] {"Start", "Stop"})]
    public override string CustomField
    {
      get
      {
        // A null or empty value is replaced with "Stop" and written back, so the getter can change
        // stored state.
        if (string.IsNullOrEmpty(base.CustomField))
          base.CustomField = "Stop";
        return base.CustomField;
      }
      set
      {
        base.CustomField = value;
      }
    }

    public override string TypeDisplayName
    {
      get
      {
        return "Address";
      }
    }

    public override Type[] InputTypes
    {
      get { return new Type[] { typeof(Location) }; }
    }

    public override Type OutputType
    {
      get { return typeof(string); }
    }

    internal void SetGeocoder(Geocoder gc)
    {
      m_gc = gc;
    }

    public override Column Clone(bool bKeepState)
    {
      // The clone gets this column's cached geocoder and so skips the factory lookup.
      Column c = base.Clone(bKeepState);
      ((GeocoderColumn)c).SetGeocoder(this.m_gc);
      return c;
    }
  }
}
