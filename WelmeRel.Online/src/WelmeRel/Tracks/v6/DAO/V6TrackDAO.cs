/*
 * Selects MySQL or SQL Server data-access objects for track data in the track_data_v6 table,
 * buffers points with increasing sequence numbers, raises a track's DirtyCount after duplicate-key
 * failures and deletes a track's rows in batches. A lazily created factory singleton picks the
 * database flavour once from the configured type.
 */
using System.Data;

using WelmeRel.Tracks.DAO;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Threading;

namespace WelmeRel.Tracks.v6.DAO {
  #region Factories
  internal abstract class TrackDAOFactoryV6 : DAOFactory {
    private static TrackDAOFactoryV6 m_daoFactory = null;

    /// <summary>
    /// Double-checked locking creates the singleton once; the lock object is the TrackDAOFactory
    /// type, shared with any other code locking on it.
    /// </summary>
    public static TrackDAOFactoryV6 GetDAOFactory() {
      if (m_daoFactory == null) {
        using (TimedLock.Lock(typeof(TrackDAOFactory), "GetDAOFactory")) {
          if (m_daoFactory == null) {
            string dbType = DAOFactory.DatabaseType;

            // Compared case-sensitively; any other database type leaves the field null, so null is
            // returned and creation is retried on the next call.
            if (dbType == "MySQL") {
              m_daoFactory = new TrackDAOMySQLFactoryV6();
            } else if (dbType == "MSSQL") {
              m_daoFactory = new TrackDAOMSSQLFactoryV6();
            }
          }
        }
      }

      return m_daoFactory;
    }

    public abstract TrackDataListDAOSQL GetTrackDataListDAO();
    public abstract TrackDataWriterDAOBase GetTrackWriterDAO();
    public abstract TrackDataReaderDAOSQLV6 GetTrackDataReaderDAO();
  }

  /// <summary>
  /// Only the writer and reader differ between the two factories; both return the same list DAO
  /// class.
  /// </summary>
  internal class TrackDAOMSSQLFactoryV6 : TrackDAOFactoryV6 {
    public override TrackDataListDAOSQL GetTrackDataListDAO() {
      return new TrackDataListDAOSQLV6();
    }

    public override TrackDataWriterDAOBase GetTrackWriterDAO() {
      return new TrackDataWriterDAOMSSQLV6();
    }

    public override TrackDataReaderDAOSQLV6 GetTrackDataReaderDAO() {
      return new TrackDataReaderDAOMSSQLV6();
    }
  }

  internal class TrackDAOMySQLFactoryV6 : TrackDAOFactoryV6 {
    public override TrackDataListDAOSQL GetTrackDataListDAO() {
      return new TrackDataListDAOSQLV6();
    }

    public override TrackDataWriterDAOBase GetTrackWriterDAO() {
      return new TrackDataWriterDAOMySQLV6();
    }

    public override TrackDataReaderDAOSQLV6 GetTrackDataReaderDAO() {
      return new TrackDataReaderDAOMySQLV6();
    }
  }

  #endregion

  public class TrackDataBatchWriterDAOV6 : DAOList {
    private int m_iTrackInfoID;
    /// <summary>
    /// Numbering starts at 1 for each new writer instance.
    /// </summary>
    private int m_iSequenceNum = 1;

    public TrackDataBatchWriterDAOV6(int iTrackInfoID)
      : base("track_data_v6") {
      if (!(iTrackInfoID > 0)) throw new System.ArgumentException("iTrackInfoID");

      m_iTrackInfoID = iTrackInfoID;
    }

    public void Add(TrackPoint tp) {
      DataRow rowNew = this.BaseTable.NewRow();
      SetInteger(rowNew, "track_info_id", m_iTrackInfoID);
      // Post-increment stamps the current number and advances it, so points get 1, 2, 3 in Add
      // order.
      SetInteger(rowNew, "sequence_num", m_iSequenceNum++);
      SetTrackPointV6(rowNew, tp);
      this.BaseTable.Rows.Add(rowNew);
    }

    protected override bool UpdateBatch(string strTableName) {
      // Trackinfo request flush all pending inserts and updates
      // to the database at regular intervals. 
      return true;
    }

    // Do nothing
    protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e) { }

    /// <summary>
    /// Throws, so this list cannot materialize typed items.
    /// </summary>
    protected override System.Type GetItemType() { throw new System.NotSupportedException(); }
  }

  #region V6
  internal class TrackDataListDAOSQLV6 : TrackDataListDAOSQL {

    public TrackDataListDAOSQLV6()
      : base("track_data_v6") { }

    protected override long GetTrackDataID(DataRow row) {
      // Row identity comes from the track info ID and sequence number, the same pair written by
      // SetTrackData.
      return TPKeyV6.CreateID(GetInteger("track_info_id", row), GetInteger("sequence_num", row));
    }

    protected override void SetTrackData(DataRow row, TrackPoint tp, int iSequenceNum) {
      // Sequence numbers are 1-based.
      if (iSequenceNum < 1) throw new System.ArgumentException("SequenceNum must be bigger than 0");

      SetInteger(row, "track_info_id", TrackInfoID);
      SetInteger(row, "sequence_num", iSequenceNum);
      SetTrackPointV6(row, tp);
    }

    // Do nothing
    protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e) {}

    public override void Update() {
      try {
        base.Update();
      } catch (DAOException dex) {
        // Without an inner exception the code is 0, which matches neither duplicate code, so no
        // count fix is scheduled.
        int iError = dex.InnerException != null ? DAOFactory.GetErrorCode(dex.InnerException) : 0;					
        bool isMySql = (string.Compare(DAOFactory.DatabaseType, "MySQL", true) == 0);

        // Check for duplicate entry to ensure we store the correct  dirty sequnece number
        if ((isMySql && iError == 1062) || (!isMySql && iError == 2627))
        {						
					FixDirtyCount();
				}

        // The bare throw rethrows with the original stack trace after the fix has been scheduled.
        throw;
      }
    }

    private void FixDirtyCount() {
      // Runs once the transaction is done, whether or not it succeeded, since the success flag is
      // ignored.
      TransactionDoneHelper.OnTransactionDone((_, succesful) => {
        var iMaxVal = System.Convert.ToInt32(ExecuteScalar("SELECT max(sequence_num) FROM track_data_v6 WHERE track_info_id = " + TrackInfoID));
        var trackInfo = new TrackInfo();
        trackInfo.LoadByID(TrackInfoID);

        // Only raises the count: with DirtyCount 40 and a stored maximum of 45 it becomes 45, but
        // a DirtyCount of 50 is left alone.
        if (trackInfo.DirtyCount < iMaxVal) {
          trackInfo.DirtyCount = iMaxVal;
          trackInfo.Update();
        }

      });
    }
  }

  internal class TrackDataWriterDAOMSSQLV6 : TrackDataWriterDAOBase {
    /// <summary>
    /// Deletes gate messages before track data, 250 rows per statement with a 10 ms pause, until a
    /// statement removes no rows, which keeps each delete short.
    /// </summary>
    public override void CleanTrackInfo(int iTrackInfoID) {
      string sessionSql = "DELETE TOP(" + 250 + ") FROM gate_message_record_v6 WHERE track_info_id = " + iTrackInfoID;
      string sql = "DELETE TOP(" + 250 + ") FROM track_data_v6 WHERE track_info_id = " + iTrackInfoID;

      while (this.ExecuteNonQuery(sessionSql) > 0) {
        System.Threading.Thread.Sleep(10);
      }

      while (this.ExecuteNonQuery(sql) > 0) {
        System.Threading.Thread.Sleep(10);
      }
    }
  }

  internal class TrackDataWriterDAOMySQLV6 : TrackDataWriterDAOBase {
    /// <summary>
    /// Same batched delete in MySQL syntax, using LIMIT in place of TOP.
    /// </summary>
    public override void CleanTrackInfo(int iTrackInfoID) {
      string sessionSql = "DELETE FROM gate_message_record_v6 WHERE track_info_id = " + iTrackInfoID + " LIMIT " + 250;
      string sql = "DELETE FROM track_data_v6 WHERE track_info_id = " + iTrackInfoID + " LIMIT " + 250; 

      while (this.ExecuteNonQuery(sessionSql) > 0) {
        System.Threading.Thread.Sleep(10);
      }

      while (this.ExecuteNonQuery(sql) > 0) {
        System.Threading.Thread.Sleep(10);
      }
    }
  }
  #endregion
}
