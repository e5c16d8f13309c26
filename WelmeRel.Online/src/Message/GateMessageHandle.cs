using System;
using System.Collections.Generic;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// Represents a handle to a device's units data.
	/// </summary>
	public class GateMessageHandle : IDisposable
	{
		private NmeaConnection m_nmeaConn = null;
		private GateMessageWriter m_gMsgWriter = null;
		private GateMessage m_gMsg = null;
		
		/// <summary>
		/// Initializes a new instance of GateMessageHandle
		/// </summary>
		/// <param name="gMsgWriter">GateMessageWriter</param>
		/// <param name="conn">NmeaConnection managing the device.</param>
		public GateMessageHandle(GateMessageWriter gMsgWriter, NmeaConnection conn)
		{
			this.m_nmeaConn = conn;
			this.m_gMsgWriter = gMsgWriter;
		}
		
		/// <summary>
		/// Initializes a new instance of GateMessageHandle
		/// </summary>
		/// <param name="msg">GateMessage</param>
		public GateMessageHandle(GateMessage msg)
		{
			this.m_gMsg = msg;
		}

		/// <summary>
		/// Gets the NmeaConnection for the device.
		/// </summary>
		internal NmeaConnection Connection
		{
			get { return this.m_nmeaConn; }
		}
		
		/// <summary>
		/// Ensures that a the message that created this handle has a valid track point.
		/// </summary>
		/// <param name="gMsg">GateMessage with track point.</param>
		public void EnsureTrackPoint(GateMessage gMsg)
		{
			// The gMsg argument is unused; only the writer given to the constructor is checked.
			if (this.m_gMsgWriter != null)
				this.m_gMsgWriter.EnsureTrackpoint();
		}

		/// <summary>
		/// Triggers a connection information event.
		/// </summary>
		/// <param name="oSender">Sender object.</param>
		/// <param name="oArgument">Data to be triggered.</param>
		public void TriggerConnectionInfo(object oSender, object oArgument)
		{
			if (this.m_nmeaConn != null)
				this.m_nmeaConn.TriggerConnectionInfo(oSender, oArgument);
		}
		
		/// <summary>
		/// Adds a record to current messages if it was not sent last time.
		/// </summary>
		/// <param name="record">GateMessageRecord object.</param>
		public void AddRecord(GateMessageRecord record)
		{
			// A handle built from a plain GateMessage has no writer or connection, so AddRecord
			// does nothing for it.
			if (this.m_gMsgWriter != null && this.m_nmeaConn != null)
			{
				GateMessageRecord existing = this.m_gMsgWriter.Records.Find(delegate(GateMessageRecord x)
				{
					return (x.Field.ID == record.Field.ID);
				});
				// Only add the record if we are not overriding one that was from the actual message.
				if (existing == null || existing.FromMessage == false)
				{
					record.SaveFlag = true; // For instance a script want to save this, may be changed.
					record.Piggybacking = false;
					record.Unchanged = false; // This will make the server recognize this record when saving by a devices message, we should make a clone of record instead to not mess it up with our devices
					if (existing != null)
					{
						// The old record is removed first, so the writer holds at most one record
						// per field.
						this.m_gMsgWriter.RemoveRecord(existing);
					}

					this.m_gMsgWriter.AddRecord(record);
					this.m_gMsgWriter.SaveFlag = true; // The save all flag

					this.m_gMsgWriter.SetCurrentMessageRecords(this.m_nmeaConn.CurrentRecords); // Above times save all will take care of all rules, including all saves, last time thise realy should save all flags that script determined.
					// The writer is saved right away, so the added record is stored before the
					// message goes on.
					this.m_gMsgWriter.Update();  // Saved directly now to prevent sending them any further
					
					// Should we save to DB here or wait on script receycling messages
					DateTime dateTimeFix = this.m_nmeaConn.GateUser.TrackPoint != null ? this.m_nmeaConn.GateUser.TrackPoint.UTC : DateTime.UtcNow;

					List<GateMessageRecord> recs = this.m_gMsgWriter.Records;

					// See DirectoryItemFactory for how messages fields are saved (search for ":")
					CurrentMessageRecords crecs = this.m_nmeaConn.CurrentRecords;
					crecs.AddGateRecord(record, dateTimeFix);
					crecs.Update();
				}
			}
		}

		/// <summary>
		/// Cleans the handle up.
		/// </summary>
		public void Dispose()
		{
			this.m_nmeaConn = null;
			this.m_gMsgWriter = null;
		}
	}
}
