using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Tracks;
using GateMessageRecord = WelmeRel.Tracks.GateMessageRecord;


namespace WelmeRel.Online.Message.DAO
{
	/// <summary>
	/// Base Database Access Object layer for reading Gate message.
	/// </summary>
	public abstract class GateMessageReaderBaseDAOSQL : DAOReaderBase
	{
		/// <summary>
		/// Returns the GateMessages for a Track Info.
		/// </summary>
		/// <param name="iTrackInfoID"></param>
		/// <returns>GateMessages</returns>
		public abstract IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID);

		
	}
}
