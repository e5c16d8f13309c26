using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// Represents a Gate message created by a WelmeRel GateServer, i.e in a ruleChain
	/// </summary>
	[Serialize("gateMessage")]
	public class GateMessage
	{
		/// <summary>
		/// The _DateTimeServer value is saved with this variable.
		/// It is protected, because a test harness derives from this class.
		/// </summary>
		protected DateTime m_dtUtc;

		/// <summary>
		/// Constructor with options
		/// </summary>
		/// <param name="tp">The track point.</param>
		/// <param name="arrRecords">Records to be added as properties.</param>
		/// <param name="dtUTC">Time that the posting server recieved in UTC.</param>
		/// <param name="iUserID">Database ID of owner of GateMessage.</param>
		/// <param name="iDeviceID">Database ID of device that created GateMessage.</param>
		public GateMessage(TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID)
			: this(tp, arrRecords, dtUTC, iUserID, iDeviceID, 0) { }

		/// <summary>
		/// Database identifier for the gate message.
		/// This value is set by methods Load or InsertNewMessage in GateMessageWriter,
		/// </summary>
		protected long m_longID = 0;

		/// <summary>
		/// Trackpoint that will be saved to the database.
		/// </summary>
		protected TrackPoint m_tp = null;

		/// <summary>
		/// GateMessageRecords that will be saved to the database.
		/// </summary>
		protected GateMessageRecord[] m_arrRecords = null;

		/// <summary>
		/// User identifier of the user that will receive the message.
		/// </summary>
		protected int m_iUserID = 0;
		
		/// <summary>
		/// User identifier of the parent-user of the user that will receive the message.
		/// </summary>
		private int m_iParentUserID = 0;

		/// <summary>
		/// Device identifier for the device that sent the message.
		/// </summary>
		protected int m_iDeviceID = 0;

		/// <summary>
		/// Trackpoint ID.
		/// </summary>
		protected int m_iTrackInfoID = 0;

		/// <summary>
		/// ToString value for message.
		/// </summary>
		protected string m_strToString = null;



		/// <summary>
		/// Merged copies carry Falsify but not IsScheduled.
		/// </summary>
		private bool m_bIsScheduled = false;
		private bool m_bFalsify = false;

		/// <summary>
		/// Constructor with options
		/// </summary>
		/// <param name="tp">The track point.</param>
		/// <param name="arrRecords">Records to be added as properties</param>
		/// /// <param name="dtUTC">Time that the posting server recieved in UTC</param>
		/// <param name="iUserID">Database ID of owner of GateMessage</param>
		/// <param name="iDeviceID">Database ID of device that created GateMessage</param>
		/// <param name="iTrackInfoID">Trackpoint ID</param>
		public GateMessage(TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID, int iTrackInfoID)
		{
			this.m_tp = tp;
			this.m_arrRecords = arrRecords;
			this.m_dtUtc = dtUTC;
			this.m_iUserID = iUserID;
			this.m_iDeviceID = iDeviceID;
			this.m_iTrackInfoID = iTrackInfoID;
		}

		/// <summary>
		/// Constructor with options
		/// </summary>
		/// <param name="longID"></param>
		/// <param name="tp"></param>
		/// <param name="arrRecords"></param>
		/// <param name="dtUTC"></param>
		/// <param name="iUserID"></param>
		/// <param name="iDeviceID"></param>
		[Obsolete("The new track storage does not have gate message ID.")]
		public GateMessage(long longID, TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID)
			: this(longID, tp, arrRecords, dtUTC, iUserID, iDeviceID, 0) { }

		/// <summary>
		/// Constructor with options
		/// </summary>
		/// <param name="longID">ID in database</param>
		/// <param name="tp">Track point included in GateMessage</param>
		/// <param name="arrRecords">Records included in GateMessage</param>
		/// <param name="dtUTC">Date that the posting server recieved in UTC</param>
		/// <param name="iUserID">Database ID of owner of GateMessage</param>
		/// <param name="iDeviceID">Database ID of device that created GateMessage</param>
		/// <param name="iTrackInfoID"></param>
		[Obsolete("The new track storage does not have gate message ID.")]
		public GateMessage(long longID, TrackPoint tp, GateMessageRecord[] arrRecords, System.DateTime dtUTC, int iUserID, int iDeviceID, int iTrackInfoID)
		{
			this.m_longID = longID;
			this.m_tp = tp;
			this.m_arrRecords = arrRecords;
			this.m_dtUtc = dtUTC;
			this.m_iUserID = iUserID;
			this.m_iDeviceID = iDeviceID;
			this.m_iTrackInfoID = iTrackInfoID;
		}

		/// <summary>
		/// - Identification in database
		/// </summary>
		[Obsolete("The new track storage does not have gate message.")]
		public long LongID
		{
			get { return this.m_longID; }
		}

		/// <summary>
		/// Sets the longID from the SubmitMessage method.
		/// </summary>
		/// <param name="lngID">ID in database.</param>
		[Obsolete("The new track storage does not have gate message.")]
		internal void SetLongID(long lngID)
		{
			// The database ID can be set only once; a second set throws, so an ID is never
			// reassigned.
			if (this.m_longID == 0)
				this.m_longID = lngID;
			else
				throw new InvalidOperationException("Cannot set a new database ID for GateMessage object");
		}

		/// <summary>
		/// Gets the trackpoint.
		/// </summary>
		[Serialize]
		public TrackPoint TrackPoint
		{
			get { return this.m_tp; }
		}

		/// <summary>
		/// Retrieves, by index (zero-based), a property that contains the name, value, type, and unit type of the record.
		/// </summary>
		/// <param name="iIndex">Index of the property.</param>
		public GateMessageRecord GetRecord(int iIndex)
		{
			GateMessageRecord grecord = null;
			// Out-of-range indexes and a missing record array return null instead of throwing.
			if (this.m_arrRecords != null && iIndex >= 0 && iIndex < this.m_arrRecords.Length)
			{
				grecord = this.m_arrRecords[iIndex];
			}

			return grecord;
		}

		/// <summary>
		/// Retrieves a gate message record.
		/// </summary>
		/// <param name="iMsgFieldID">Database identifier of field.</param>
		/// <returns></returns>
		public GateMessageRecord GetRecordByMessageField(int iMsgFieldID)
		{
			GateMessageRecord grecord = null;
			GateMessageRecord record = null;
			// IDs of 0 or below never match. A null record array throws here, unlike GetRecord by
			// index.
			if (iMsgFieldID > 0)
			{
				for (int i = 0; i < this.m_arrRecords.Length; i++)
				{
					record = this.m_arrRecords[i];
					if (record.Field.ID == iMsgFieldID)
					{
						grecord = record;
						break;
					}
				}

				return grecord;
			}

			return null;
		}

		/// <summary>
		/// Retrieves, by name, a property that contains the name, value, type, and unit type of the record.
		/// </summary>
		/// <param name="strName">Name of property.</param>
		public GateMessageRecord GetRecord(string strName)
		{
			GateMessageRecord gmRecord = null;
			MessageNamespace ns = MessageNamespace.GetDefaultNamespace();

			if (strName != null)
			{
				foreach (GateMessageRecord record in this.m_arrRecords)
				{
					// Name matching is case-insensitive and limited to the default namespace.
					if (record.Field.NamespaceId == ns.ID && string.Compare(record.Field.Name, strName, StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						gmRecord = record;
						break;
					}
				}
			}

			return gmRecord;
		}

		/// <summary>
		/// Gets the message records.
		/// </summary>
		[Serialize]
		public virtual IEnumerable<GateMessageRecord> Records
		{
			get { return this.m_arrRecords; }
		}

		public List<GateMessageRecord> FindAll(MessageField msgField)
		{
			List<GateMessageRecord> lstRec = new List<GateMessageRecord>();
			foreach (GateMessageRecord mr in this.Records)
			{
				if (mr.Field.Equals(msgField))
				{
					lstRec.Add(mr);
				}
			}

			return lstRec;
		}

		/// <summary>
		/// # of records the message has.
		/// </summary>
		public int RecordCount
		{
			get { return this.m_arrRecords != null ? this.m_arrRecords.Length : 0; }
		}

		/// <summary>
		/// The time stamp at which the server recieved the message (in UTC time).
		/// </summary>
		[Serialize]
		public System.DateTime ServerTimeStamp
		{
			get { return this.m_dtUtc; }
		}

		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		[Serialize]
		public int UserID
		{
			get { return this.m_iUserID; }
		}

		/// <summary>
		/// Gets the parent-user's identifier.
		/// </summary>
		public int ParentUserID
		{
			get { return this.m_iParentUserID; }
		}

		/// <summary>
		/// Sets the parent-user's identifier.
		/// </summary>
		/// <param name="iParentUserID">Database identifier of the user's parent user object.</param>
		internal void SetParentUserID(int iParentUserID)
		{
			this.m_iParentUserID = iParentUserID;
		}

		/// <summary>
		/// Changes the owner of this message.
		/// </summary>
		/// <param name="iUserID">Database identifier of the user.</param>
		/// <param name="iParentUserID">Database identifier of the user's parent user object.</param>
		internal GateMessage ChangeOwner(int iUserID, int iParentUserID)
		{
			this.m_iUserID = iUserID;
			this.m_iParentUserID = iParentUserID;
			return this;
		}

		/// <summary>
		/// Deletes a gate message record from the object.
		/// </summary>
		/// <param name="iMessageRecordID">Database identifier of the message record.</param>
		internal void DeleteRecord(int iMessageRecordID)
		{
			// Removes every record whose field ID matches, and resets the cached string so it is
			// rebuilt.
			this.m_arrRecords = Array.FindAll(this.m_arrRecords,
				delegate(GateMessageRecord _rec) { return (_rec.Field.ID != iMessageRecordID); });

			this.m_strToString = null;
		}


		/// <summary>
		/// - Identification for device (in case some people use the same unit concurrently with WelmeRel).
		/// </summary>
		[Serialize]
		public int DeviceID
		{
			get { return this.m_iDeviceID; }
		}

		/// <summary>
		/// Gets the TrackInfoID.
		/// </summary>
		public int TrackInfoID
		{
			get { return this.m_iTrackInfoID; }
		}

		public bool IsScheduled
		{
			set { this.m_bIsScheduled = value; }
			get { return this.m_bIsScheduled; }
		}

		public bool Falsify
		{
			set { this.m_bFalsify = value; }
			get { return this.m_bFalsify; }
		}

		/// <summary>
		/// Merges a list of records with this message.
		/// </summary>
		/// <param name="listRecordsToMerge">List of records to be merged.</param>
		/// <returns>A new GateMessage with the merged records.</returns>
		internal GateMessage MergeRecords(IList<GateMessageRecord> listRecordsToMerge)
		{
			List<GateMessageRecord> lstRec = new List<GateMessageRecord>(this.Records);
			foreach (GateMessageRecord recNew in listRecordsToMerge)
			{
				// A merged record replaces the first one with the same field ID; unknown fields
				// are appended.
				int iIndex = lstRec.FindIndex(delegate(GateMessageRecord recOld) { return recOld.Field.ID == recNew.Field.ID; });

				if (iIndex > -1)
				{
					lstRec[iIndex] = recNew;
				}
				else
				{
					lstRec.Add(recNew);
				}
			}

			// The subtype is kept so a ghost message stays a ghost after merging.
			GateMessage gNew =
				this is GhostGateMessage
					? new GhostGateMessage(this.LongID, this.TrackPoint, lstRec.ToArray(), this.ServerTimeStamp, this.UserID,
						this.DeviceID, this.TrackInfoID)
					: new GateMessage(this.LongID, this.TrackPoint, lstRec.ToArray(), this.ServerTimeStamp, this.UserID,
						this.DeviceID, this.TrackInfoID);
			gNew.Falsify = this.Falsify;
			gNew.SetParentUserID(this.ParentUserID);
			return gNew;
		}

		/// <summary>
		/// For debugging.
		/// </summary>
		/// <param name="obj">The object to be compared to the current instance.</param>
		public override bool Equals(object obj)
		{
			bool equal = false;
			GateMessage gmOther = obj as GateMessage;
			// Check for nullness
			if (gmOther != null)
			{
				if ((this.TrackPoint == null && gmOther.TrackPoint == null) || (this.TrackPoint != null && this.TrackPoint.Equals(gmOther.TrackPoint)))
				{
					// The pair is ordered by track point ID, so a.Equals(b) checks the same way as
					// b.Equals(a).
					GateMessage gELow = this, gEHigh = gmOther;
					if (this.TrackPoint != null && gmOther.TrackPoint != null)
					{
						gELow = this.TrackPoint.ID <= gmOther.TrackPoint.ID ? this : gmOther;
						gEHigh = this.TrackPoint.ID > gmOther.TrackPoint.ID ? this : gmOther;
					}

					equal = gELow.RecordCount == gEHigh.RecordCount;
					{
						// Verify each records are there
						for (int i = 0; equal == true && i < gELow.RecordCount; i++)
						{
							GateMessageRecord record = gELow.GetRecord(i);
							GateMessageRecord compareTo = record != null ? gEHigh.GetRecordByMessageField(record.Field.ID) : null;
							// A save-changes-only record may be absent on the other side; any
							// other record must be present with an equal value.
							if (record.SaveChangesOnly &&
								(compareTo == null || record.RecordData.Data.Equals(compareTo.RecordData.Data)) == false)
							{
								// No match
								equal = false;
								break;
							}
							else if (record.SaveChangesOnly == false &&
								(compareTo != null && record.RecordData.Data.Equals(compareTo.RecordData.Data)) == false)
							{
								// No match
								equal = false;
								break;
							}
						}

						// The reverse pass catches records that exist only on the higher side.
						for (int i = 0; equal == true && i < gEHigh.RecordCount; i++)
						{
							GateMessageRecord record = gEHigh.GetRecord(i);
							GateMessageRecord compareTo = record != null ? gELow.GetRecordByMessageField(record.Field.ID) : null;
							if (compareTo == null || compareTo.RecordData.Data.Equals(record.RecordData.Data) == false)
							{
								// No match
								equal = false;
								break;
							}
						}
					}
				}
			}

			return equal;
		}

		/// <summary>
		/// Returns a string representation of the GateMessage.
		/// </summary>
		/// <param name="strNamespace">Record namespace.</param>
		public virtual string ToString(string strNamespace)
		{
			int iNamespace = 0;
			if (strNamespace == null)
			{
				iNamespace = MessageNamespace.GetDefaultNamespace().ID;
			}
			else
			{
				MessageNamespace messageNamespace = MessageNamespace.GetMessageNamespace(strNamespace);
				iNamespace = messageNamespace.ID;
			}

			StringBuilder sb = new StringBuilder();
			int iResult = 0;

			sb.Append(this.TrackPoint);
			if (this.m_arrRecords != null)
			{
				foreach (GateMessageRecord record in this.Records)
				{
					// avoid to go deeper and conver if unnecessary
					if (iNamespace == record.Field.NamespaceId && record.Field.Name != "_DateTimeServer")
					{
						sb.Append(record);
						iResult++;
					}
				}
			}

			if (this.m_iTrackInfoID == 0)
			{
				// A trailing " x" marks a message that has no track info ID yet.
				sb.Append(" x");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns a string representation of the GateMessage.
		/// </summary>
		public override string ToString()
		{
			// The text is cached; DeleteRecord clears the cache, but other changes to the records
			// do not.
			if (this.m_strToString == null)
				this.m_strToString = this.ToString(null);
			return this.m_strToString;
		}
	}
}
