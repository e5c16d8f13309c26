/*
 * Holds the latest dynamic data for one user: track point, speed, message records keyed by field
 * id, properties, attributes, activity time and last transport. The static Merge combines the
 * stored bag with an incoming update and returns the new stored state. Through the ref parameter,
 * it also strips unchanged entries from the update, or nulls it, so mostly differences remain to
 * push. A bag without a track point is a keep-alive, an update older than the stored point is
 * history, and otherwise the update is merged as valid or invalid. AcceptID and Route decide which
 * sessions see a bag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Serialization;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Directory.Net
{
    /// <summary>
    /// Represents a set of MessageRecords. Used to send data to eg Clients
    /// </summary>
    [Serialize]
    public class UserDynamicDataPushBag : ISubscribedPushMessage
    {
        /// <summary>
        /// Records keyed by field id; only default-namespace records are kept, and a later record
        /// for the same field replaces the earlier one.
        /// </summary>
        internal Dictionary<int, MessageRecord> _gateMessageRecords;
        private TrackPoint _trackPoint = null;

        #region constructors
        
        /// <summary>
        /// Used by the merge helpers, which set every member through object initializers; ID stays
        /// 0 until assigned.
        /// </summary>
        internal UserDynamicDataPushBag()
        {
            Properties = new Dictionary<string, object>();
            Attributes = new Dictionary<string, AttributeBase>();

            _gateMessageRecords = new Dictionary<int, MessageRecord>();
        }

        public UserDynamicDataPushBag(int iUserID) : this()
        {
            ID = iUserID;
        }

        #endregion
        bool ISubscribedPushMessage.AcceptID(Session session, long subscribedID)
        {
            // A positive subscribedID picks a stored view filter for the session's application;
            // zero or a negative id uses NOPViewFilter, and an id with no stored filter rejects
            // the bag.
            var dynamicViewFilter = subscribedID > 0 ? ViewStore.GetSingleton().GetFilter(session.ApplicationID, (int) subscribedID) : new NOPViewFilter();

            // The first time passed is the track point's UTC when a point exists, otherwise
            // DeviceActivity; the second is always DeviceActivity.
            return dynamicViewFilter != null && dynamicViewFilter.IsInView(
                                     (int)ID,
                                     TrackPoint != null ? TrackPoint.UTC : DeviceActivity,
                                     DeviceActivity);
        }

        public virtual Route Route
        {
            get
            {
                // A new route is built on each get; a session receives the bag only if the user is
                // in the session's application and passes the session's user-level access check.
                return Route.CreateCustomRoute((IPushMessage message, Session session) =>
                        UsersInAppStore.GetSingleton().IsInApp(session.ApplicationID, (int)ID) &&
                        session.CheckUserLevelAccess((int)ID)
                );
            }
        }

        #region Properties

        [Serialize("id")]
        public long ID { get; set; }

        [Serialize(OmitEmpty = true)]
        public TrackPoint TrackPoint
        {
            get { return _trackPoint; }
            set
            {
                // A subclass of TrackPoint is copied into a plain TrackPoint, so the stored value
                // always has exactly the TrackPoint type.
                if (value != null && value.GetType() != typeof(TrackPoint))
                    _trackPoint = new TrackPoint(value.Position, value.Velocity, value.UTC, value.Valid);
                else
                    _trackPoint = value;

                // A missing velocity becomes Velocity(0, 0), and the position, time and validity
                // are kept.
                if (_trackPoint != null && _trackPoint.Velocity == null)
                    _trackPoint = new TrackPoint(_trackPoint.Position, new Velocity(0, 0), _trackPoint.UTC, _trackPoint.Valid);

                // A missing position becomes Position(0, 0) and the point is marked invalid; for
                // example, a point with null position and Valid true is stored as (0, 0) with
                // Valid false, so m_merge takes the invalid path for it.
                if (_trackPoint != null && _trackPoint.Position == null)
                    _trackPoint = new TrackPoint(new Position(0, 0), _trackPoint.Velocity, _trackPoint.UTC, false);
            }
        }

        [Serialize]
        public Double CalculatedSpeed { get; set; }

        [Serialize]
        public Dictionary<Int32, MessageRecord> RecordData
        {
            get
            {
                // A new dictionary is built on each get, so callers cannot add or remove stored
                // records through it.
                var dic = new Dictionary<Int32, MessageRecord>();

                foreach (var item in _gateMessageRecords)
                {
                    dic[item.Key] = item.Value;
                }

                return dic;
            }
        }


        [Serialize]
        public Dictionary<string, object> Properties { get; protected set; }

        [Serialize]
        public Dictionary<string, AttributeBase> Attributes { get; protected set; }

        [Serialize]
        public DateTime DeviceActivity { get; set; }


        [Serialize("lastTransportProtocol")]
        public string LastTransport { get; set; }

        #endregion

        #region Methods

        public List<GateMessageRecord> GateMessageRecords
        {
            // Unwraps each stored MessageRecord to its GateMessageRecord and drops the timestamps.
            get { return _gateMessageRecords.Values.ToList().ConvertAll(_record => _record.Record); }
        }

        public void AddGateMessage(GateMessage message)
        {            
            foreach (var item in message.Records)
            {
                // Each record is stamped with the message's track point time, or with the current
                // UTC time when the message has no track point.
                var time = message.TrackPoint == null ? DateTime.UtcNow : message.TrackPoint.UTC;
                AddGateMessageRecord(new MessageRecord(item,time));
            }
        }

        internal void AddGateMessageRecords(IEnumerable<MessageRecord> records)
        {
            foreach (var item in records)
            {                
                AddGateMessageRecord(item);
            }
        }

        private void AddGateMessageRecord(MessageRecord messageRecord)
        {
            // Records from any other namespace are dropped without notice.
            if (messageRecord.Record.Field.NamespaceId == MessageNamespace.GetDefaultNamespace().ID)
                _gateMessageRecords[messageRecord.Record.Field.ID] = messageRecord;
        }

        public void AddProperty(string strKey, Object property)
        {
            // Overwrites any earlier value stored under the same key.
            Properties[strKey] = property;
        }

        internal static UserDynamicDataPushBag Merge(UserDynamicDataPushBag readOnly, ref UserDynamicDataPushBag updatedBag)
        {
            // With nothing stored yet, the update itself becomes the stored bag and is left whole.
            if (readOnly == null)
            {
                return updatedBag;
            }

            // The keep-alive test must come first: m_isHistory and m_merge read
            // updatedBag.TrackPoint.UTC and Valid, which would throw on a null track point.
            if (m_isKeepAlive(updatedBag))
            {
                return m_mergeKeepAlive(readOnly, updatedBag);
            }

            // An update older than the stored point, for example stored UTC 10:05 and update
            // 10:00, takes the history path and never replaces the stored position.
            if (m_isHistory(readOnly, updatedBag))
            {
                return m_mergeHistoryMessage(readOnly, ref updatedBag);
            }

            return m_merge(readOnly, updatedBag);
        }

        internal static UserDynamicDataPushBag PruneMessageField(UserDynamicDataPushBag readOnly, Int32 iRemoveRecordID)
        {
            // Copies every dictionary so the removal leaves readOnly's own dictionaries unchanged;
            // the values inside them are shared, and an id that is not present leaves the copy
            // equal to the original.
            var updatedBag = new UserDynamicDataPushBag
            {
                DeviceActivity = readOnly.DeviceActivity,
                ID = readOnly.ID,
                Attributes = new Dictionary<string, AttributeBase>(readOnly.Attributes),
                Properties = new Dictionary<string, object>(readOnly.Properties),
                _gateMessageRecords = new Dictionary<int, MessageRecord>(readOnly._gateMessageRecords),
                TrackPoint = readOnly.TrackPoint,
                CalculatedSpeed = readOnly.CalculatedSpeed,
                LastTransport = readOnly.LastTransport,
            };

            updatedBag._gateMessageRecords.Remove(iRemoveRecordID);

            return updatedBag;
        }

        /// <summary>
        /// Only the track point decides: a bag with no point counts as keep-alive whatever
        /// attributes, properties or records it carries.
        /// </summary>
        private static bool m_isKeepAlive(UserDynamicDataPushBag bag)
        {
            return bag.TrackPoint == null;
        }

        private static UserDynamicDataPushBag m_mergeKeepAlive(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            // Only DeviceActivity comes from the update; everything else, including readOnly's
            // dictionary instances themselves, is taken over, so any attributes, properties or
            // records in a keep-alive update are not merged.
            var mergedBag = new UserDynamicDataPushBag
            {
                DeviceActivity = updatedBag.DeviceActivity,
                ID = readOnly.ID,
                Attributes = readOnly.Attributes,
                Properties = readOnly.Properties,
                _gateMessageRecords = readOnly._gateMessageRecords,
                TrackPoint = readOnly.TrackPoint,
                CalculatedSpeed = readOnly.CalculatedSpeed,
                LastTransport = readOnly.LastTransport,
            };

            // The caller's update keeps its own contents but gets the stored speed.
            updatedBag.CalculatedSpeed = readOnly.CalculatedSpeed;

            return mergedBag;
        }

        private static bool m_isHistory(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            // Strictly older only: an update with the same UTC as the stored point is not history,
            // and a stored bag without a point never makes one.
            return readOnly.TrackPoint != null && readOnly.TrackPoint.UTC > updatedBag.TrackPoint.UTC;
        }

        private static UserDynamicDataPushBag m_mergeHistoryMessage(UserDynamicDataPushBag readOnly, ref UserDynamicDataPushBag updatedBag)
        {
            var mergedBag = new UserDynamicDataPushBag
            {
                DeviceActivity = readOnly.DeviceActivity < updatedBag.DeviceActivity ? updatedBag.DeviceActivity : readOnly.DeviceActivity,
                ID = updatedBag.ID,
                TrackPoint = readOnly.TrackPoint,
                Attributes = new Dictionary<string, AttributeBase>(readOnly.Attributes),
                Properties = new Dictionary<string, object>(readOnly.Properties),
                _gateMessageRecords = new Dictionary<int, MessageRecord>(readOnly._gateMessageRecords),
                CalculatedSpeed = readOnly.CalculatedSpeed,
            };

            // Writing the winning time back into the update lets m_shouldPushHistory tell whether
            // the update moved activity forward.
            updatedBag.DeviceActivity = mergedBag.DeviceActivity;

            // History updates merge only attributes and properties; their message records are not
            // merged into the stored bag.
            m_mergeAttributes(readOnly, updatedBag, mergedBag);
            m_mergeProperties(readOnly, updatedBag, mergedBag);

            // The caller's update is nulled unless it still carries a changed attribute or
            // property, or raised the activity time. If it is kept, its track point and records
            // are cleared so only the new values remain.
            if (!m_shouldPushHistory(readOnly, updatedBag))
            {
                updatedBag = null;
            }
            else
            {
                updatedBag.TrackPoint = null;
                updatedBag.CalculatedSpeed = readOnly.CalculatedSpeed;
                updatedBag._gateMessageRecords.Clear();
            }

            return mergedBag;
        }

        private static bool m_shouldPushHistory(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            // For example, with stored activity 10:05 and update 10:07, the update's activity is
            // now 10:07, so it is kept even with no changed attributes or properties.
            return updatedBag.Attributes.Count > 0 || updatedBag.Properties.Count > 0 || readOnly.DeviceActivity < updatedBag.DeviceActivity;
        }

        private static UserDynamicDataPushBag m_merge(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            // A valid track point replaces the stored one; an invalid one keeps the stored
            // position, speed aside.
            return updatedBag.TrackPoint.Valid ? m_mergeValid(readOnly, updatedBag) : m_mergeInvalid(readOnly, updatedBag);
        }

        private static UserDynamicDataPushBag m_mergeValid(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            // Fresh copies of readOnly's dictionaries, so entries added by m_appendData do not
            // change the stored bag's own dictionaries.
            var mergedBag = new UserDynamicDataPushBag
            {
                DeviceActivity = updatedBag.DeviceActivity,
                ID = updatedBag.ID,
                Attributes = new Dictionary<string, AttributeBase>(readOnly.Attributes),
                Properties = new Dictionary<string, object>(readOnly.Properties),
                _gateMessageRecords = new Dictionary<int, MessageRecord>(readOnly._gateMessageRecords),
                TrackPoint = updatedBag.TrackPoint,
                CalculatedSpeed = updatedBag.CalculatedSpeed,
                LastTransport = updatedBag.LastTransport,
            };

            m_appendData(readOnly, updatedBag, mergedBag);

            return mergedBag;
        }

        private static UserDynamicDataPushBag m_mergeInvalid(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag)
        {
            var mergedBag = new UserDynamicDataPushBag
            {
                DeviceActivity = updatedBag.DeviceActivity,
                ID = updatedBag.ID,
                Attributes = new Dictionary<string, AttributeBase>(readOnly.Attributes),
                Properties = new Dictionary<string, object>(readOnly.Properties),
                _gateMessageRecords = new Dictionary<int, MessageRecord>(readOnly._gateMessageRecords),
                TrackPoint = readOnly.TrackPoint,
                CalculatedSpeed = updatedBag.CalculatedSpeed,
                LastTransport = updatedBag.LastTransport,
            };

            // The caller's update object is given the stored track point in place of its invalid
            // one.
            updatedBag.TrackPoint = readOnly.TrackPoint;

            m_appendData(readOnly, updatedBag, mergedBag);

            return mergedBag;
        }

        private static void m_appendData(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag, UserDynamicDataPushBag mergedBag)
        {
            // Each helper puts changed entries into mergedBag and removes unchanged ones from
            // updatedBag, so the update ends up holding only the differences.
            m_mergeAttributes(readOnly, updatedBag, mergedBag);
            m_mergeProperties(readOnly, updatedBag, mergedBag);
            m_mergeRecordData(readOnly, updatedBag, mergedBag);
        }

        private static void m_mergeAttributes(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag, UserDynamicDataPushBag mergedBag)
        {
            // Keys are collected here and removed after the loop, because a dictionary cannot be
            // changed while it is being enumerated.
            var duplicatedKeys = new List<string>();
            foreach (var pair in updatedBag.Attributes)
            {
                AttributeBase attribute;

                bool consistent = readOnly.Attributes.TryGetValue(pair.Key, out attribute);
                // Values are compared through ValueToObject with object.Equals, so two different
                // attribute instances holding equal values count as unchanged.
                bool hasSameData = consistent && attribute != null && pair.Value != null &&
                                   Equals(attribute.ValueToObject, pair.Value.ValueToObject);

                if (hasSameData)
                {
                    duplicatedKeys.Add(pair.Key);
                }
                else if (consistent && attribute == null && pair.Value == null)
                {
                    duplicatedKeys.Add(pair.Key);
                }
                else
                {
                    // New or changed attributes overwrite the merged entry; keys absent from the
                    // update keep their stored values.
                    mergedBag.Attributes[pair.Key] = pair.Value;
                }
            }

            foreach (var key in duplicatedKeys)
            {
                updatedBag.Attributes.Remove(key);
            }
        }

        private static void m_mergeProperties(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag, UserDynamicDataPushBag mergedBag)
        {
            var duplicatedKeys = new List<string>();
            foreach (var pair in updatedBag.Properties)
            {
                object obj;
                // A stored null equals only a null update.
                if (readOnly.Properties.TryGetValue(pair.Key, out obj) && Equals(obj, pair.Value))
                {
                    duplicatedKeys.Add(pair.Key);
                }
                else
                {
                    mergedBag.Properties[pair.Key] = pair.Value;
                }
            }

            foreach (var key in duplicatedKeys)
            {
                updatedBag.Properties.Remove(key);
            }
        }

        private static void m_mergeRecordData(UserDynamicDataPushBag readOnly, UserDynamicDataPushBag updatedBag, UserDynamicDataPushBag mergedBag)
        {
            var duplicatedKeys = new List<int>();
            foreach (var pair in updatedBag._gateMessageRecords)
            {
                MessageRecord obj;
                // Records compare by RecordData only, so a record with equal data but a newer time
                // is a duplicate, and the stored record keeps its older time.
                if (readOnly._gateMessageRecords.TryGetValue(pair.Key, out obj) && obj.Record.RecordData.Equals(pair.Value.Record.RecordData))
                {
                    duplicatedKeys.Add(pair.Key);
                }
                else
                {
                    mergedBag._gateMessageRecords[pair.Key] = pair.Value;
                }
            }

            foreach (var key in duplicatedKeys)
            {
                updatedBag._gateMessageRecords.Remove(key);
            }
        }

        /// <summary>
        /// Pairs a gate message record with a timestamp; only Time and Value carry the Serialize
        /// attribute, not the record itself.
        /// </summary>
        [Serialize]
        public struct MessageRecord
        {
            private GateMessageRecord _record;
            private DateTime _time;

            public MessageRecord(GateMessageRecord record, DateTime time)
            {
                _record = record;
                _time = time;
            }

            public GateMessageRecord Record
            {
                get { return _record; }
            }

            [Serialize]
            public DateTime Time
            {
                get { return _time; }
            }

            [Serialize]
            public Object Value
            {
                get
                {
                    // Exposes the record's data directly, so the serialized form holds the time
                    // and the data side by side.
                    return Record.RecordData.Data;
                }
            }
        }

        #endregion
    }
}
