/*
 * Removes the gate messages of every track data row belonging to one track info. The row IDs are
 * read with a nested SQL reader, then passed to the gate message writer in batches of up to 25,
 * with a 10 ms pause after each batch.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Message;

namespace WelmeRel.Tracks.DAO
{
    internal abstract class TrackDataWriterDAOSQL : TrackDataWriterDAOBase
    {
		protected void CleanupGateMessages(int iTrackInfoID)
		{
			// The IDs are fully read into a list first, because the batching loop needs Count and
			// GetRange.
			List<long> iArrTrackDataIDs = new List<long>(new TrackDataIDReader().GetTrackDataIDs(iTrackInfoID));
			int iOffset = 0;
			do
			{
				// For 60 IDs the batches are 25, 25 and 10. With no IDs the do-while still makes
				// one call with an empty list.
				int len = Math.Min(25, iArrTrackDataIDs.Count - iOffset);
				m_CleanupGateMessages2(iArrTrackDataIDs.GetRange(iOffset, len));
				Thread.Sleep(10);
				iOffset += len;
			} while (iOffset < iArrTrackDataIDs.Count);
		}

		private void m_CleanupGateMessages2(List<long> lstTrackDataIDs)
		{
			GateMessageWriter.RemoveGateMessagesByPeriod(lstTrackDataIDs, DateTime.MaxValue, -1);
		}

		/// <summary>
		/// Helper class to get the track data ID's of a track
		/// </summary>
		private class TrackDataIDReader : DAOReaderBase
		{
			private string m_sqlQuery;

			public IEnumerable<long> GetTrackDataIDs(int iTrackInfoID)
			{
				m_sqlQuery = "SELECT track_data_id FROM track_data WHERE track_info_id = " + iTrackInfoID;
				foreach (System.Data.IDataReader reader in Execute())
					yield return GetLong(reader, "track_data_id");
			}

			protected override string GetSqlCommand()
			{
				return m_sqlQuery;
			}
		}
    }
}
