using Privitix.Functional.Linq;
using Privitix.Message;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Tracks;
using WelmeRel.Online.Directory;
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Message
{
    public class GateMessageReader : Privitix.DAO.BOReaderBase, WelmeRel.Online.Message.IGateMessageReader
    {
        public GateMessageReader()
        {
            // Every lookup in this reader goes through the combined DAO.
            base.DaoBaseObject = (Privitix.DAO.DAOReaderBase)new WelmeRel.Online.Message.DAO.GateMessageReaderCombinedDAO();
        }

        public virtual System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> LoadLatestUniqueRecordsByUser(int iUserID, bool bFilterNotMapped)
        {
            // A single-user query is run as a range of one.
            return m_DAO.LoadLatestUniqueRecordsByUser(new int[] { iUserID }, bFilterNotMapped);
        }

        public virtual System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<WelmeRel.Online.Message.GateMessage>> LoadSimplifiedLatestUniqueRecordsByUserRange(int[] arrUserIDs, bool bFilterNotMapped)
        {
            // Calls the DAO's "changed" method, not a "latest" one.
            return m_DAO.LoadSimplifiedChangedUniqueRecordsByUserRange(arrUserIDs, bFilterNotMapped);
        }

        public virtual WelmeRel.Online.Message.GateMessage FindGateMessage(int iUserID, System.DateTime time)
        {
            // Loads every message of each track active at the given time, with no time limit, then
            // sorts by distance from that time. An empty result gives null.
            System.Collections.Generic.List<GateMessage> temp = new WelmeRel.Tracks.TrackInfoReader().GetTrackInfoByUser(iUserID, time, time).SelectMany(tl => GetGateMessageByTrackInfo(tl.ID, DateTime.MinValue, DateTime.MaxValue, false)).ToList();
            temp.Sort((left, right) => {
                // Ties keep no fixed order, because List.Sort is not stable.
                double l = Math.Abs((left.TrackPoint.UTC - time).TotalSeconds);
                return l.CompareTo(Math.Abs((right.TrackPoint.UTC - time).TotalSeconds));
            });

            return temp.FirstOrDefault();
        }

        [Obsolete("2017-01-25 by Sam K")]
        public System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, long lStartIndex, int iCount, System.DateTime utcStart, System.DateTime utcStop, bool bValid, System.Collections.Generic.IEnumerable<string> arrVariables)
        {
            return GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid);
        }
        public System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, System.DateTime utcStart, System.DateTime utcStop, bool bValid)
        {
            WelmeRel.Tracks.TrackInfo clsTrackInfo = new WelmeRel.Tracks.TrackInfo();
            clsTrackInfo.LoadByID(iTrackInfoID);
            // A child track has no messages of its own and reads them from its parent track.
            if (clsTrackInfo.ParentTrackInfoID > 0)
            {
                iTrackInfoID = clsTrackInfo.ParentTrackInfoID;
            }
            if (clsTrackInfo.ParentTrackInfoID > 0)
            {
                System.Collections.Generic.List<GateMessage> lstMessages = m_DAO.GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, utcStop, bValid).ToList();
                int start = 0;

                // A child track only covers part of its parent's span, so the window is narrowed
                // to the child's own MinTimeStamp to MaxTimeStamp.
                utcStart = utcStart < clsTrackInfo.MinTimeStamp ? clsTrackInfo.MinTimeStamp : utcStart;
                utcStop = utcStop > clsTrackInfo.MaxTimeStamp ? clsTrackInfo.MaxTimeStamp : utcStop;

                // Replays the whole parent track so records saved only on change carry the values
                // in force at utcStart. The first emulated message at or after utcStart replaces
                // the stored one at the same index, so the returned series starts with a full set
                // of fields. Emulation yields one message per input message in order, which keeps
                // the indices aligned.
                foreach (GateMessage msg in GateMessageReader.EmulateMessageRecords(lstMessages, null))
                {
                    if (msg.TrackPoint.UTC >= utcStart)
                    {
                        lstMessages[start] = msg;
                        break;
                    }
                    start++;
                }

                System.Collections.Generic.List<GateMessage> retVal = new List<GateMessage>();
                // The message that first reaches utcStop is still included before the loop stops.
                for (; start < lstMessages.Count; start++)
                {
                    GateMessage gm = lstMessages[start];
                    // Messages are loaded from the parent track, so each one is re-owned to the
                    // child track's owner.
                    retVal.Add(gm.ChangeOwner(clsTrackInfo.OwnerID, gm.UserID));
                    if (gm.TrackPoint.UTC >= utcStop)
                        break;
                }
                return retVal;
            }
            else
            {
                return m_DAO.GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid);
            }
        }

        [Obsolete("2017-01-25 by Sam K. Note: Index, Length, Variables and sorting is not applied")]
        public System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> GetGateMessageByUser(int iUserID, long lStartIndex, int iCount, System.DateTime utcStart, System.DateTime utcStop, bool bValid, System.Collections.Generic.IEnumerable<string> arrVariables, bool bAscending)
        {
            return GetGateMessageByUser(iUserID, utcStart, utcStop, bValid);
        }
        public System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> GetGateMessageByUser(int iUserID, System.DateTime utcStart, System.DateTime utcStop, bool bValid)
        {
            // Each track clips to the same window. ToList runs every track query once before the
            // result is ordered by UTC.
            return new WelmeRel.Tracks.TrackInfoReader().GetTrackInfoByUser(iUserID, utcStart, utcStop).SelectMany(ti => GetGateMessageByTrackInfo(ti.ID, utcStart, utcStop, bValid)).ToList().OrderBy(p => p.TrackPoint.UTC);
        }

        /// <summary>
        /// The messages of the gate event's user within the event's time span.
        /// </summary>
        public System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> GetGateMessagesInEvent(long lEventID, long lStartIndex, int iCount, bool bValid)
        {
            WelmeRel.Online.Event.GateEventWriter gateEvent = new WelmeRel.Online.Event.GateEventWriter();
            gateEvent.LoadByLongID(lEventID);
            return GetGateMessageByUser(gateEvent.UserId, gateEvent.BoundingBox.MinTime, gateEvent.BoundingBox.MaxTime, bValid).Skip((int)lStartIndex).Take(iCount);
        }

        [Obsolete("Don't use this in production")]
        public virtual System.Collections.Generic.IEnumerable<WelmeRel.Online.Message.GateMessage> LoadByUser(int iUserID)
        {
            return GetGateMessageByUser(iUserID, DateTime.MinValue, DateTime.MaxValue, false);
        }

        /// <summary>
        /// Reads a sequence of GateMessage objects, and emulates what the device sent to the system.
        /// </summary>
        /// <param name="messages">The sequence of messages to return</param>
        /// <param name="records">A empty dictionary to use as record cache</param>
        /// <returns>A IEnumerable of GateMessage objects</returns>
        public static IEnumerable<GateMessage> EmulateMessageRecords(IEnumerable<GateMessage> messages, Dictionary<int, GateMessageRecord> records)
        {
            return EmulateMessageRecords(messages, records, false, true);
        }

        /// <summary>
        /// Reads a sequence of GateMessage objects, and emulates what the device sent to the system.
        /// </summary>
        /// <param name="messages">The sequence of messages to return</param>
        /// <param name="records">
        /// A empty dictionary to use as record cache. All records in the dictionary will not be saved.
        /// Will only contains records when reading ends (no more messages).
        /// </param>
        /// <param name="bAsLive">If the reader should the function as the reader it read the messages from are in real-time.</param>
        /// <param name="bEmulateSpeed">Emualte speed for message.</param>
        /// <returns>A IEnumerable of GateMessage objects</returns>
        public static IEnumerable<GateMessage> EmulateMessageRecords(IEnumerable<GateMessage> messages, Dictionary<int, GateMessageRecord> records, bool bAsLive, bool bEmulateSpeed)
        {
            // With no cache passed in, a fresh one is used and its contents are lost when reading
            // ends.
            if (records == null)
                records = new Dictionary<int, GateMessageRecord>();

            int? flagUserID = null;
            int? flagParentUserID = null;
            MessageField? flagSpeed = MessageFieldReader.GetReader().FindMessageField("Speed", MessageNamespace.GetDefaultNamespace());

            // Lazily evaluated. Nothing runs, and no exception is raised, until the caller
            // enumerates.
            foreach (GateMessage msg in messages)
            {
                // The flag is set when reading the first row.
                if (flagUserID == null)
                    flagUserID = msg.UserID;

                // Each message must have the same UserID for proper function.
                if (flagUserID.Value != msg.UserID)
                    throw new InvalidOperationException("Record emulation cannot handle records of multiple users.");

                // If ParentUserID has suddenly changed, empty the record cache.
                // This should only happen when reading records of multiple users.
                if (flagParentUserID == null)
                    flagParentUserID = msg.ParentUserID;
                else if (flagParentUserID != msg.ParentUserID)
                {
                    // Empty the record cache
                    flagParentUserID = msg.ParentUserID;
                    // A new dictionary, not Clear, so a dictionary passed in by the caller keeps
                    // its contents.
                    records = new Dictionary<int, GateMessageRecord>();
                }

                // Sized for the worst case where every record goes out with this message alone.
                // storecount holds how many slots are used.
                GateMessageRecord[] storage = new GateMessageRecord[msg.RecordCount];
                int storecount = 0;

                bool bSpeedBeenSaved = false;
                foreach (GateMessageRecord record in msg.Records)
                {
                    GateMessageRecord writableRecord = record;
                    // A speed record the device sent and marked for saving is replaced by one
                    // Device.CreateSpeedRecord builds from the track point. When that returns
                    // null, the stored value is kept.
                    if (bEmulateSpeed && flagSpeed.HasValue && flagSpeed.Value.ID == writableRecord.Field.ID && writableRecord.SaveFlag)
                    {
                        bSpeedBeenSaved = true;
                        // Speed is worked out for the parent user when there is one. A
                        // ParentUserID of zero or less means the message's own user.
                        GateMessageRecord distanceRecord = Device.CreateSpeedRecord(msg.ParentUserID <= 0 ? msg.UserID : msg.ParentUserID, msg.TrackPoint, writableRecord);

                        if (distanceRecord != null)
                        {
                            writableRecord = GateMessageRecord.NewRecord(writableRecord, distanceRecord.RecordData.Data);
                        }
                    }

                    // In live mode, a record equal to the last cached value of the same field is
                    // marked Unchanged.
                    if (bAsLive)
                    {
                        GateMessageRecord cachedRecord;
                        if (records.TryGetValue(writableRecord.Field.ID, out cachedRecord))
                        {
                            if (cachedRecord.RecordData.Equals(writableRecord.RecordData))
                            {
                                writableRecord.Unchanged = true;
                            }
                        }
                    }

                    // Fields saved on change only are kept in the cache and written with every
                    // later message. Other fields go out with this message alone, and any older
                    // cached value for them is dropped.
                    if (writableRecord.SaveChangesOnly)
                    {
                        records[writableRecord.Field.ID] = writableRecord;
                    }
                    else
                    {
                        records.Remove(writableRecord.Field.ID);
                        storage[storecount] = writableRecord;
                        storecount += 1;
                    }
                }

                // When the message had no saved speed, a speed is built from the cached speed
                // record, or from null if there is none, and cached for this and later messages.
                if (bEmulateSpeed && !bSpeedBeenSaved && flagSpeed.HasValue)
                {
                    GateMessageRecord speedRecord = records.ContainsKey(flagSpeed.Value.ID) ? records[flagSpeed.Value.ID] : null;
                    GateMessageRecord distanceRecord = Device.CreateSpeedRecord(msg.ParentUserID <= 0 ? msg.UserID : msg.ParentUserID, msg.TrackPoint, speedRecord);
                    if (distanceRecord != null)
                    {
                        records[flagSpeed.Value.ID] = distanceRecord;
                    }
                }

                // If the message has no records and there are no saved records, return the message as it is.
                if ((storage.Length + records.Count) == 0)
                {
                    yield return msg;
                    continue;
                }

                System.Collections.Generic.ICollection<GateMessageRecord> write = records.Values;

                // As live: Going to foreach all records selecting those that have changes,
                //          so a copy is needed to prevent memory changes.
                //          Saved records that no longer exist in the message are left out,
                //          except the speed field.
                if (bAsLive)
                {
                    List<GateMessageRecord> saverecords = new List<GateMessageRecord>(records.Values);
                    List<GateMessageRecord> latest = new List<GateMessageRecord>(msg.Records);
                    foreach (KeyValuePair<int, GateMessageRecord> kvp in records)
                    {
                        if (kvp.Value.SaveChangesOnly == false)
                        {
                            // Uses flagSpeed.Value with no HasValue check, so this throws if the
                            // Speed field is not defined.
                            if (kvp.Key != flagSpeed.Value.ID && latest.FindIndex(x => x.Field.ID == kvp.Key) == -1)
                                saverecords.RemoveAll(x => x.Field.ID == kvp.Key);
                        }
                    }
                    write = saverecords;
                }

                // Cached records come first, followed by this message's own records. For example,
                // 3 cached records and 2 others give 5 records, and the others start at index 3.
                GateMessageRecord[] newStorage = new GateMessageRecord[write.Count + storecount];
                write.CopyTo(newStorage, 0);
                Array.Copy(storage, 0, newStorage, write.Count, storecount);

                GateMessage result;
                // The ghost message type is kept, so callers that check for it still see it.
                if (msg is GhostGateMessage)
                    result = new GhostGateMessage(msg.LongID, msg.TrackPoint, newStorage, msg.ServerTimeStamp, msg.UserID, msg.DeviceID, msg.TrackInfoID);
                else
                    result = new GateMessage(msg.LongID, msg.TrackPoint, newStorage, msg.ServerTimeStamp, msg.UserID, msg.DeviceID, msg.TrackInfoID);
                result.Falsify = msg.Falsify;
                result.SetParentUserID(msg.ParentUserID);

                yield return result;
            }

        }

        /// <summary>
        /// Messages are grouped per user, so each user's records go through EmulateMessageRecords
        /// with that user's own cache. Within a group the input order is kept. The output comes
        /// user by user, not in input order. Caches for users seen before are reused and filled in
        /// records.
        /// </summary>
        public static IEnumerable<GateMessage> EmulateMessageRecordsByUser(IEnumerable<GateMessage> messages, Dictionary<int, Dictionary<int, GateMessageRecord>> records)
        {
            List<GateMessage> messagesRetVal = new List<GateMessage>();
            Dictionary<int, List<GateMessage>> messagesGroup = new Dictionary<int, List<GateMessage>>();

            foreach (GateMessage msg in messages)
            {
                if (!messagesGroup.ContainsKey(msg.UserID))
                {
                    messagesGroup.Add(msg.UserID, new List<GateMessage>());
                }
                messagesGroup[msg.UserID].Add(msg);
            }

            // Process each user
            foreach (KeyValuePair<int, List<GateMessage>> kvp in messagesGroup)
            {
                if (!records.ContainsKey(kvp.Key))
                {
                    // add dictionary for records.
                    records.Add(kvp.Key, new Dictionary<int, GateMessageRecord>());
                }

                int row = 0;
                foreach (GateMessage retmsg in EmulateMessageRecords(kvp.Value, records[kvp.Key]))
                {
                    messagesRetVal.Add(retmsg);

                    // The cache is cleared when the next message of this user belongs to another
                    // track, so saved values never carry across tracks. This works because
                    // emulation runs lazily, one message at a time.
                    if (row + 1 < kvp.Value.Count)
                    {
                        if (!(kvp.Value[row + 1].TrackInfoID == retmsg.TrackInfoID))
                        {
                            // Clear record cache if trackinfo has changed.
                            records[kvp.Key].Clear();
                        }
                    }

                    row++;
                }
            }

            return messagesRetVal;
        }

        /// <summary>
        /// Reads a sequence of GateMessage objects, and evaluates any script for that message field this user have.
        /// </summary>
        /// <param name="messages">The sequence of messages to return</param>
        /// <returns>A IEnumerable of GateMessage objects</returns>
        public static IEnumerable<GateMessage> EmulateFieldScripts(IEnumerable<GateMessage> messages)
        {
            // Scripts are loaded once per user per call. A null list means the message passes
            // through unchanged.
            Dictionary<int, List<MessageFieldDictionaryScript>> userScripts = new Dictionary<int, List<MessageFieldDictionaryScript>>();
            FieldScriptEvaluator eval = new FieldScriptEvaluator();
            // This call gets its own script engine instead of the shared one.
            eval.UseSharedEngine(false);
            foreach (GateMessage msg in messages)
            {
                List<MessageFieldDictionaryScript> scripts;
                if (!userScripts.TryGetValue(msg.UserID, out scripts))
                {
                    scripts = FieldScriptEvaluator.GetFieldScriptsByUser(msg.UserID);
                    userScripts.Add(msg.UserID, scripts);
                }
                yield return scripts == null ? msg : eval.Run(msg, scripts);
            }
        }

        /// <summary>
        /// Filters messages by message field - based on the user's ClassPrivileges.
        /// </summary>
        /// <remarks>If a message have no fields it is returned anyway.</remarks>
        /// <param name="session">A session with the privilege to filter by.</param>
        /// <param name="messages">A list to filter.</param>
        /// <returns>A sequence of messages the user have access to see.</returns>
        public static IEnumerable<GateMessage> FilterByMessageFieldPrivilege(Privitix.Directory.Session session, IEnumerable<GateMessage> messages)
        {
            // One privilege cache is used for the whole sequence, so each field's access is looked
            // up once.
            Privitix.Directory.Security.ObjectPrivilegeCache cache = new Privitix.Directory.Security.ObjectPrivilegeCache(session, "_ReadMessageFields");
            foreach (GateMessage message in messages)
            {
                List<GateMessageRecord> records = new List<GateMessageRecord>(cache.FilterByObjectLevelAccess(message.Records, record => record.Field.ID));
                // Only a message that has lost fields is rebuilt. The rebuilt message keeps
                // Falsify and ParentUserID.
                if (records.Count == message.RecordCount)
                {
                    yield return message;
                }
                else
                {
                    GateMessage filteredMessage = new GateMessage(message.LongID, message.TrackPoint, records.ToArray(), message.ServerTimeStamp, message.UserID, message.DeviceID, message.TrackInfoID);
                    filteredMessage.Falsify = message.Falsify;
                    filteredMessage.SetParentUserID(message.ParentUserID);
                    yield return filteredMessage;
                }
            }
        }

        /// <summary>
        /// Filters a single message's fields by message field - based on the user's ClassPrivileges.
        /// </summary>
        /// <param name="session">A session with the privilege to filter by.</param>
        /// <param name="gm">A message to filter.</param>
        /// <returns>A message with all fields the user has access to see.</returns>
        public static GateMessage FilterByMessageFieldPrivilege(Privitix.Directory.Session session, GateMessage gm)
        {
            // A null message gives null.
            GateMessage filteredResult = null;
            if (gm != null)
            {
                foreach (GateMessage resultMessage in FilterByMessageFieldPrivilege(session, new GateMessage[] {gm}))
                {
                    filteredResult = resultMessage;
                    break;
                }
            }
            return filteredResult;
        }

        /// <summary>
        /// The DAO set in the constructor. The cast throws if DaoBaseObject was swapped for another
        /// type.
        /// </summary>
        private WelmeRel.Online.Message.DAO.GateMessageReaderCombinedDAO m_DAO
        {
            get
            {
                return (WelmeRel.Online.Message.DAO.GateMessageReaderCombinedDAO)base.DaoBaseObject;
            }
        }
    }
}
