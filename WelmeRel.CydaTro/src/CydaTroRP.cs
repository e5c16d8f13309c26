  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using Privitix.Geo;
  using Privitix.Nmea;

  namespace WelmeRel.CydaTro
  {
    /// <summary>
    /// Used to parse standard CydaTro sentences which always start with $RP. Holds <code>TrackPoint</code> and <code>Status</code> data.
    /// </summary>
    public class CydaTroRP : CydaTroBase
    {
      private string m_strUnitID = null;
      private int m_iReportID = 0;
      private int m_iSatelliteCount = 0;

      /// <summary>
      /// Creates a new instance of this class from a received sentence.
      /// </summary>
      public CydaTroRP(CydaTroSentence sentence) : base(sentence)
      {
      }

      /// <summary>Our unit identifier</summary>
      public string UnitID
      {
        get
        {
          return m_strUnitID;
        }
      }

      /// <summary>ID of the event that caused the report</summary>
      public int ReportID
      {
        get
        {
          return m_iReportID;
        }
      }

      /// <summary>How many satellites are in use.</summary>
      public int SatelliteCount
      {
        get
        {
          return m_iSatelliteCount;
        }
      }

      /// <summary>Not used throw an exception</summary>
      public override Dictionary<string, object> Status
      {
        get
        {
          throw new InvalidOperationException("Call IntelliTracDeviceDefintion.AddStatusMessages() to get status messages");
        }
      }

      /// <summary>
      /// Verifies that a sentence is of $RP type
      /// </summary>
      static public bool IsRP(CydaTroSentence sentence)
      {
        return sentence != null && sentence.Prefix == "$RP";
      }

      /// <summary>
      /// Not implemented
      /// </summary>
      protected override Sentence BuildSentence()
      {
        throw new NotImplementedException("CydaTroRP.BuildSentence() not implemented.");
      }

      /// <summary>
      /// Creates internal data from sentence.
      /// </summary>
      protected override void ParseSentence(Sentence sentence)
      {
        CydaTroSentence rpSentence = (CydaTroSentence)sentence;

        if (!IsRP(rpSentence))
        {
          throw new InvalidOperationException("Not an $RP sentence");
        }

        m_strUnitID = rpSentence.GetField(1);

        bool bValid = true;
        m_iSatelliteCount = Privitix.Nmea.Parser.ParseNmeaInt(rpSentence.GetField(8));
        // Fewer than 3 satellites gives an invalid fix unless the GPS-time check below decides
        // otherwise.
        bValid = m_iSatelliteCount >= 3;

        DateTime tsUnit = DateTime.MinValue;
        try
        {
          // An unparsable unit time is left as MinValue instead of failing the report.
          tsUnit = CydaTroParser.ParseCydaTroDateTime(rpSentence.GetField(2));
        }
        catch (Exception)
        {
        }

        //Check timestamps, check if they are valid
        string str02 = rpSentence.GetField(14);
        // When field 14 holds a 14-character GPS time, it overrides the satellite-count validity.
        if (str02 != null && str02.Length == 14)
        {
          DateTime tsGps = DateTime.MinValue;
          try
          {
            tsGps = CydaTroParser.ParseCydaTroDateTime(str02);
          }
          catch (Exception)
          {
          }

          // Valid fix only if the times are within 30s of each other
          bValid = false;
          if (tsGps != DateTime.MinValue)
          {
            bValid = Math.Abs((tsGps - tsUnit).TotalSeconds) <= 30;
          }
        }

        double dLat = Privitix.Nmea.Parser.ParseNmeaDouble(rpSentence.GetField(3));
        double dLon = Privitix.Nmea.Parser.ParseNmeaDouble(rpSentence.GetField(4));
        double dKph = Privitix.Nmea.Parser.ParseNmeaDouble(rpSentence.GetField(5));
        double dHeading = Privitix.Nmea.Parser.ParseNmeaDouble(rpSentence.GetField(6));
        double dAlt = Privitix.Nmea.Parser.ParseNmeaDouble(rpSentence.GetField(7));
        m_iReportID = Privitix.Nmea.Parser.ParseNmeaInt(rpSentence.GetField(9));
        switch (m_iReportID)
        {
          // Since the unit is not able to detect correct GPS fix in virtual ignition, we have to ignore the value.
          case 201: // Virtual Ignition ON
          case 193: // OutOfBox
          case 194: // InBox
            // These events force the fix to valid, even over the time check above.
            bValid = true;
            break;
          default:
            break;
        }

        if(m_iReportID == 206)
          SetStatus("HarshAcceleration", true);

        if(m_iReportID == 208)
          SetStatus("HarshBraking", true);
        else if (m_iReportID == 221)
        for(int iSensor = 0; iSensor < 4; iSensor++)
        {
        // Report 221 holds four sensor ID and value pairs, starting at field 16. A sensor whose
        // value is missing or non-numeric is skipped.
        double dSensor;
        if (double.TryParse(Convert.ToString(sentence.GetField(17 + (iSensor * 2))), NumberStyles.Float, CultureInfo.InvariantCulture, out dSensor))
          AddOneWire(sentence.GetField(16 + (iSensor * 2)), dSensor);
        }
        else if(m_iReportID == 227)
          SetStatus("HarshCornering", true);

        SetTrackPoint(new TrackPoint(new Position(dLat, dLon, dAlt), new Velocity(dKph, dHeading, SpeedUnits.Kph), tsUnit, bValid));
      }
    }
  }
