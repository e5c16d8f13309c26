/*
 * Answers _getupdaterules with the filter settings of the connected user's live track recorder.
 * Commit builds one FRVAL for each filter whose value is nonzero. It then sends an FRRET carrying
 * the count of those values, followed by the FRVALs in a fixed order. Begin, DoProcessSentence and
 * Rollback do nothing.
 */
using Privitix.Nmea;
using WelmeRel.Online.Net;
using WelmeRel.Tracks;
using WelmeRel.Online.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Command.DAO;


namespace WelmeRel.Online.Command
{
  [LoadableAttribute(Installable = true, Description = "Returns update rules for user")]
  public class UpdateRulesCmd : IncomingCmd
  {
    const string m_strCommand = "_getupdaterules"; 

    public override void Begin() { }


    protected override void DoProcessSentence(Sentence sentence)
    {
    } 


    public override void Commit()
    {
      GateUser user = NmeaConnection.GateUser;
      TrackRecorder rec = user.LifeTrackRecorder;

      // Counts the FRVAL sentences that will follow the FRRET, so it must be incremented exactly
      // where a filter value is created.
      int iCount = 0;

      FRVAL distFilter = null;
      // A zero filter is treated as unset and is left out of both the values and the count. For
      // example, DistanceFilter 50 with all other filters at 0 gives a count of 1 and a single
      // DistanceFilter sentence.
      if (rec.DistanceFilter != 0.0)
      {
        distFilter = new FRVAL("DistanceFilter", SentenceBuilder.BuildNmeaDouble(rec.DistanceFilter, 0, 1));
        iCount++;
      }

      FRVAL timeFilter = null;
      if (rec.TimeFilter != 0.0)
      {
        timeFilter = new FRVAL("TimeFilter", SentenceBuilder.BuildNmeaDouble(rec.TimeFilter, 0, 1));
        iCount++;
      }

      FRVAL speedFilter = null;
      if (rec.SpeedFilter != 0.0)
      {
        speedFilter = new FRVAL("SpeedFilter", SentenceBuilder.BuildNmeaDouble(rec.SpeedFilter, 0, 1));
        iCount++;
      }

      FRVAL directionFilter = null;
      if (rec.DirectionFilter != 0.0)
      {
        directionFilter = new FRVAL("DirectionFilter", SentenceBuilder.BuildNmeaDouble(rec.DirectionFilter, 0, 1));
        iCount++;
      }

      FRVAL directionThreshold = null;
      if (rec.DirectionThreshold != 0.0)
      {
        directionThreshold = new FRVAL("DirectionThreshold", SentenceBuilder.BuildNmeaDouble(rec.DirectionThreshold, 0, 1));
        iCount++;
      }


      // The FRRET goes out first, so the count comes before the values it describes.
      FRRET msg = new FRRET(user.Username, this.FRCMD.Command, iCount);
      NmeaConnection welmeRel = this.NmeaConnection;
      if(msg != null)
        welmeRel.WelmeRelToProtocol(msg.ToSentence());
      if(distFilter != null)
        welmeRel.WelmeRelToProtocol(distFilter.ToSentence());
      if (timeFilter != null)
        welmeRel.WelmeRelToProtocol(timeFilter.ToSentence());
      if (speedFilter != null)
        welmeRel.WelmeRelToProtocol(speedFilter.ToSentence());
      if (directionFilter != null)
        welmeRel.WelmeRelToProtocol(directionFilter.ToSentence());
      if (directionThreshold != null)
        welmeRel.WelmeRelToProtocol(directionThreshold.ToSentence());

    }



    public override void Rollback()
    {

    }

    public override string Name
    {
      get
      {
        return m_strCommand;
      }
    }

    public override string Namespace
    {
      get
      {
        return "WelmeRel";
      }
    }

  }
}
