namespace WelmeRel.Online.VirtualTrack {
  using System;

  #region VirtualTrackInfoBag Class

  /// <summary>
  /// VirtualTrackInfoBag helper class.
  /// </summary>
  public class VirtualTrackInfoBag {
    /// <summary>
    /// Holds one virtual track request: the parent and child user IDs and the time range for the
    /// positions to fetch.
    /// </summary>
    private int m_iTrackInfoID;
    private int m_iParentUserID;
    private int m_iChildUserID;

    private DateTime m_dtStartTime;
    private DateTime m_dtEndTime;

    /// <summary>
    /// Default constructor
    /// </summary>
    public VirtualTrackInfoBag(int iTrackInfoID, int iParentUserID, int iChildUserID,
      DateTime dtStartTime, DateTime dtEndTime) {

      // Values are stored as given; nothing checks that the IDs exist or that dtStartTime comes
      // before dtEndTime.
      m_iTrackInfoID = iTrackInfoID;
      m_iParentUserID = iParentUserID;
      m_iChildUserID = iChildUserID;
      m_dtStartTime = dtStartTime;
      m_dtEndTime = dtEndTime;
    }

    /// <summary>
    /// VirtualTrackInfoID
    /// </summary>
    public int ID {
      get {
        return m_iTrackInfoID;
      }
    }

    /// <summary>
    /// ID of the user of the parent task.
    /// </summary>
    public int ParentUserID {
      get {
        return m_iParentUserID;
      }
    }

    /// <summary>
    /// ID of the users child tasks entries.
    /// </summary>
    public int ChildUserID {
      get {
        return m_iChildUserID;
      }
    }

    /// <summary>
    /// Start time of the locations to fetch.
    /// </summary>
    public DateTime StartTime {
      get {
        return m_dtStartTime;
      }
    }

    /// <summary>
    /// End time of the posotions to fetch.
    /// </summary>
    public DateTime EndTime {
      get {
        return m_dtEndTime;
      }
    }

  }

  #endregion VirtualTrackInfoBag Class
}
