using System;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using WelmeRel.Tracks;
using WelmeRel.Online.DAO;
using Privitix.Reflection;
using WelmeRel.Online.Command.DAO;

namespace WelmeRel.Online.Command
{
  /// <summary>
  /// This command will handle the $_CreateTrackRecorder and $_SaveTrackData command.
  /// First client sends $_CreateTrackRecorder to get a track recorder. All track points arriving from now will 
  /// be added to track recorder.
  /// When all track points are sent the clients send the $_SaveTrackData command. This command will commit all track
  /// points and the track recorder.
  /// </summary>
  [LoadableAttribute(Installable = true, Description = "Receives batch upload of partial track.")]
  public class TrackBufferCmd : IncomingCmd
  {
    private TrackRecorder m_recorder = null;
    static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

    public override void Begin()
    {
      switch (FRCMD.Command)
      {
        // Clients calls this command first to obtain a track recorder. In result the client will
        // recieve its ID
        case "_CreateTrackRecorder":
          m_Start_CreateTrackRecorder();
          break;
        case "_SaveTrackData":
          m_Start_SaveTrackData();
          break;
      }
    }

    protected override void DoProcessSentence(Sentence sentence)
    {
      switch (FRCMD.Command)
      {
        case "_SaveTrackData":
          m_Process_SaveTrackData(sentence);
          break;
      }
    }

    public override void Commit()
    {
      switch (FRCMD.Command)
      {
        case "_SaveTrackData":
          m_End_SaveTrackData();
          break;
      }
    }



    public override void Rollback()
    {

    }


    /// <summary>
    /// m_recorder must be set here before any sentence is processed, because
    /// m_Process_SaveTrackData dereferences it without a null check.
    /// </summary>
    private void m_Start_SaveTrackData()
    {
      // The actual track recorder will be referenced when tp sentence arrives.
      m_recorder = NmeaConnection.GateUser.LifeTrackRecorder;
    }


    /// <summary>
    /// Track points are taken from FRPOS or RMC sentences only; any other sentence type leaves tp
    /// null and is ignored. Parse errors are logged and swallowed, so one bad sentence does not
    /// abort the whole batch.
    /// </summary>
    private void m_Process_SaveTrackData(Sentence sentence)
    {
      Privitix.Geo.TrackPoint tp = null;
      try
      {
        if (sentence == null)
          return;
        if (Privitix.Nmea.FRPOS.IsFRPOS(sentence))
        {
          FRPOS frpos = new FRPOS(sentence);
          tp = frpos.TrackPoint;
        }
        else if (Privitix.Nmea.RMC.IsRMC(sentence))
        {
          RMC rmc = new RMC(sentence);
          tp = rmc.TrackPoint;
        }
      }
      catch (Exception ex)
      {
        m_nlog.ErrorException(ex.GetType().ToString(), ex);
      }

      if (tp != null)
      {
        TrackInfo ti = m_recorder.TrackInfo;
        // Only points strictly newer than the recorder's latest time are added, so a resent or
        // overlapping batch does not duplicate or reorder points. Without a TrackInfo yet, every
        // point is accepted.
        if (ti == null || ti.BoundingBox.MaxTime < tp.UTC)
          m_recorder.AddTrackPoint(tp);
      }

    }
    

    /// <summary>
    /// Update commits the buffered points; the acknowledgement is sent only after it returns, so a
    /// failing Update sends no ack.
    /// </summary>
    private void m_End_SaveTrackData()
    {
      m_recorder.Update();


      // Send a simple ret sentence to acknowledge the track points
      FRRET retMsg = new FRRET(NmeaConnection.GateUser.Username, this.FRCMD.Command, (string[])null);
      m_nlog.Info("{0}", retMsg);
      NmeaConnection.WelmeRelToProtocol(retMsg.ToSentence());
    }


    /// <summary>
    /// The reply carries the recorder ID as its single parameter; the recorder itself is the user's
    /// existing LifeTrackRecorder, not a new one.
    /// </summary>
    private void m_Start_CreateTrackRecorder()
    {
      GateUser user = NmeaConnection.GateUser;
      TrackRecorder rec = user.LifeTrackRecorder;

      FRRET msg = new FRRET(user.Username, this.FRCMD.Command, new string[] { rec.ID.ToString() });
      m_nlog.Info("{0}", msg);
      NmeaConnection.WelmeRelToProtocol(msg.ToSentence());

    }

    public override string Name
    {
      get
      {
        return this.FRCMD.Command;
      }
    }

    public override string Namespace
    {
      get
      {
        return "WelmeRel";
      }
    }

    /// <summary>
    /// One command type serves both command names, so both rows are registered against the same
    /// TypeID. An existing row is loaded and overwritten, so running Install again updates rather
    /// than duplicates.
    /// </summary>
    public override void Install(LoadableType typeInfo)
    {
      // Install the commands
      for (int i = 0; i < 2; i++)
      {
        GateCmdDAOSQL dao = GateDAOFactory.GetDAOFactory().GetGateCmdDAO();
        string cmdName = i == 0 ? "_CreateTrackRecorder" : "_SaveTrackData";
        
        try
        {
          dao.LoadByName(cmdName);
        }
        catch (Privitix.DAO.NotFoundException) { }

        dao.Name = cmdName;
        dao.Namespace = Namespace;
        dao.Outgoing = false;
        dao.Enabled = true;
        dao.TypeID = typeInfo.ID;
        dao.Update();
      }
    }

  }
  
  
}
