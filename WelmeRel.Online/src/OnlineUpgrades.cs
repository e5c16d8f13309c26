using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Functional;
using WelmeRel.Online.Event;
using System.Data;
using Privitix.Message;
using WelmeRel.Online.Message;
using NLog;

namespace WelmeRel.Online
{
    /// <summary>
    /// A class that loads interfaces with the Privitix.Reflection interface
    /// </summary>
    [Loadable(
        Installable = true,
        Description = "Upgrades to WelmeRel.Online using the loadable type framework"
        )]
    public class OnlineUpgrades : ILoadable
    {
        #region ILoadable Members

        ///<summary>
        ///Implementation of ILoadable.Load. Used to create the object.
        ///</summary>
        public void Load(LoadableType loadableType)
        {
        }

        public void Install(LoadableType loadableType)
        {
            m_doUpgrade(new Version("0.0.0.0"), new Version(loadableType.Version));
        }
        #endregion

        /// <summary>
        /// Example: with OldVersion 4.0.0.4500, only the last two steps run. 4500 is below 4846 and
        /// 5187, but not below 3985, 4227 or 4427.
        /// </summary>
        public void Upgrade(LoadableType loadableType)
        {
            m_doUpgrade(new Version(loadableType.OldVersion), new Version(loadableType.Version));
        }

        public List<Type> Dependencies { get { return null; } }

        #region Upgrade code
        /// <summary>
        /// Marks a fresh install; the later steps use a strict greater-than test against it so that
        /// new databases skip them.
        /// </summary>
        private static readonly Version VERSION_ZERO = new Version("0.0.0.0");

        /// <summary>
        /// Execute all default upgrades, for new databases and also upgrades of old databases. So that there is no need to have a default in other places.
        /// </summary>
        private void m_doUpgrade(Version oldVersion, Version newVersion)
        {
            // This is the only step without the VERSION_ZERO guard, so it runs on install as well
            // as on upgrades from before 4.0.0.3985.
            if (oldVersion < new Version("4.0.0.3985")) // For 2.0 release
            {
                m_upgradeMessageFieldsSaveOnly();
            }

            if (oldVersion > VERSION_ZERO && oldVersion < new Version("4.0.0.4227")) // For 2.1 release
            {
                m_finishDuplicatedEvents();
            }

            if( oldVersion > VERSION_ZERO && oldVersion < new Version("4.0.0.4427") ) // 3.0 release
            {
                m_MigrateGateRecordLatest();
            }

            if (oldVersion > VERSION_ZERO && oldVersion < new Version("4.0.0.4846")) // 3.0 release
            {
                m_cleanupDriverIDStatus();
            }

            if (oldVersion > VERSION_ZERO && oldVersion < new Version("4.0.0.5187")) // 3.2 release
            {
                m_cleanupOrphanedEventRulePrivilegeSubscriptionsAndPrivilegeObjects();
            }
        }

        /// <summary>
        /// For every device definition, each field property is matched by message field name and
        /// namespace id against the definition's available dictionary entries. The matching entry's
        /// SaveChangesOnly flag is written as 0 or 1 into both device_def_field and
        /// msg_field_dictionary_entry.
        /// </summary>
        private void m_upgradeMessageFieldsSaveOnly()
        {
            DeviceDefinitionReader ddReader = new DeviceDefinitionReader();
            DAO dao = new DAO();

            foreach (DeviceDefinition dd in ddReader.LoadAll().ToList() )
            {
                var msgFields = dd.GetAvailableMsgFieldDictEntries().ToList();

                foreach (DeviceFieldProperty dfp in dd.DeviceFieldProperties.ToList() )
                {
                    DeviceFieldProperty msgField = msgFields.Find(p => p.MessageField.Name == dfp.MessageField.Name 
                        && p.MessageField.NamespaceId == dfp.MessageField.NamespaceId );

                    // When no entry matches, Find returns the default value and the field is left
                    // unchanged.
                    if (!object.Equals(msgField, default(DeviceFieldProperty)))
                    {
                        int iSaveChangesOnly = msgField.SaveChangesOnly ? 1 : 0;

                        string strSql = string.Format("UPDATE device_def_field SET save_changes_only = {0} WHERE dev_def_id = {1} and msg_field_id = {2}",
                            iSaveChangesOnly, dd.ID, dfp.MessageField.ID);
                        
                        dao.ExecuteNonQuery(strSql);


                        // Also update the UserDataFields
                        strSql = string.Format("UPDATE msg_field_dictionary_entry SET save_changes_only = {0} WHERE in_msg_field_id = {1}",
                            iSaveChangesOnly, dfp.MessageField.ID);

                        dao.ExecuteNonQuery(strSql);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the configured database type because the two databases need different
        /// UPDATE-with-join syntax. Any other type throws NotSupportedException, which aborts the
        /// steps after it.
        /// </summary>
        private void m_finishDuplicatedEvents()
        {
            switch (DAOFactory.DatabaseType)
            {
                case "MySQL":
                    m_finishDuplicatedEventsMySQL();
                    break;

                case "MSSQL" :
                    m_finishDuplicatedEventsMSSQL();
                    break;

                default:
                    throw new NotSupportedException(DAOFactory.DatabaseType + " database is not supported");
            }
        }
        private void m_finishDuplicatedEventsMySQL()
        {
            DAO dao = new DAO();

            // The index on ui_event_id is created only for the two updates below, which join on
            // that column, and is dropped again afterwards.
            dao.ExecuteNonQuery("ALTER TABLE gate_event ADD INDEX Inx_ui_event_id (ui_event_id)");
            // Ongoing events that no gate_event row references get closed = 1, ongoing = 0 and a
            // closed time of max_time_stamp, but only when their evaluator has auto_close = 1 and
            // support_ui = 1.
            dao.ExecuteNonQuery("UPDATE event e LEFT JOIN gate_event ge ON ge.ui_event_id = e.event_id SET e.closed = 1, ongoing = 0, closed_time_stamp = e.max_time_stamp WHERE e.ongoing = 1 AND ge.gate_event_id IS NULL AND e.expression_evaluator_id IN(SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE auto_close = 1 AND support_ui = 1)");
            // The same unreferenced ongoing events whose evaluator has auto_close = 0 only stop
            // being ongoing; their closed flag is not touched.
            dao.ExecuteNonQuery("UPDATE event e LEFT JOIN gate_event ge ON ge.ui_event_id = e.event_id SET ongoing = 0, closed_time_stamp = e.max_time_stamp WHERE e.ongoing = 1 AND ge.gate_event_id IS NULL AND e.expression_evaluator_id IN(SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE auto_close = 0 AND support_ui = 1)");
            dao.ExecuteNonQuery("ALTER TABLE gate_event DROP INDEX Inx_ui_event_id");
        }

        private void m_finishDuplicatedEventsMSSQL()
        {
            DAO dao = new DAO();

            dao.ExecuteNonQuery("CREATE INDEX Inx_ui_event_id ON gate_event (ui_event_id)");
            // Same logic as the MySQL version, written with the UPDATE alias FROM join form that
            // MSSQL requires.
            dao.ExecuteNonQuery("UPDATE e SET e.closed = 1, ongoing = 0, closed_time_stamp = e.max_time_stamp from event e LEFT JOIN gate_event ge ON ge.ui_event_id = e.event_id  WHERE e.ongoing = 1 AND ge.gate_event_id IS NULL AND e.expression_evaluator_id IN (SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE auto_close = 1 AND support_ui = 1)");
            dao.ExecuteNonQuery("UPDATE e SET ongoing = 0, closed_time_stamp = e.max_time_stamp from event e LEFT JOIN gate_event ge ON ge.ui_event_id = e.event_id WHERE e.ongoing = 1 AND ge.gate_event_id IS NULL AND e.expression_evaluator_id IN (SELECT gate_event_expression_evaluator_id FROM gate_event_expression_evaluator WHERE auto_close = 0 AND support_ui = 1)");
            dao.ExecuteNonQuery("DROP INDEX Inx_ui_event_id on gate_event");
        }

        private static readonly NLog.Logger _nlog = LogManager.GetCurrentClassLogger(); 

        /// <summary>
        /// Load all users with latest records and recreate them in a migrated format
        /// </summary>
        private void m_MigrateGateRecordLatest()
        {
            // All user ids are read into a list before any migration starts, so the reader has
            // been enumerated to its end before the writes begin.
            List<int> lstUsersId = new List<int>();

            string strSql = "SELECT user_id FROM gate_record_latest GROUP BY user_id";

            GenericReader reader = new GenericReader();

            foreach (IDataReader dr in reader.Execute(strSql))
            {
                lstUsersId.Add(DAOReaderBase.GetInteger(dr, "user_id"));
            }

            // Save one user at the time and not the entire batch of records as single transactions
            foreach (int iUserId in lstUsersId)
            {
                try
                {
                    m_updateUserRecordLatest(iUserId);
                }
                catch (Exception ex)
                {
                    // The failing user id is logged and the exception is rethrown, which stops the
                    // loop. Users processed earlier keep their migrated records.
                    _nlog.ErrorException("Failed to migrate LatestRecords for user: " + iUserId, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads one user's latest records with their timestamps and adds each to a
        /// CurrentMessageRecords for that user. Update is then called once. If the user has no rows
        /// with a usable timestamp, nothing is written.
        /// </summary>
        private void m_updateUserRecordLatest(int userId)
        {
            GateRecordLatestMigrator migrator = new GateRecordLatestMigrator();
            List<KeyValuePair<GateMessageRecord, DateTime>> lstMessages = migrator.LoadByUsersID(userId);

            if (lstMessages.Count > 0)
            {
                CurrentMessageRecords grl = new CurrentMessageRecords(userId);

                foreach (KeyValuePair<GateMessageRecord, DateTime> kvp in lstMessages)
                {
                    grl.AddGateRecord(kvp.Key, kvp.Value);
                }

                grl.Update();
            }
        }

        private void m_cleanupDriverIDStatus()
        {
            DAO dao = new DAO();

            // Removes status rows whose parent user no longer exists in users; the next statement
            // does the same for the child user.
            dao.ExecuteNonQuery("DELETE FROM driver_id_status where parent_user_id NOT IN (SELECT user_id FROM users)");

            dao.ExecuteNonQuery("DELETE FROM driver_id_status where child_user_id NOT IN (SELECT user_id FROM users)");
        }
        /// <summary>
        /// Deletes subscription rows and privilege object rows that point at event expression
        /// evaluators which no longer exist. A row is treated as orphaned when the count of
        /// evaluators with its id is zero.
        /// </summary>
        private void m_cleanupOrphanedEventRulePrivilegeSubscriptionsAndPrivilegeObjects()
        {
            DAO dao = new DAO();

            dao.ExecuteNonQuery(
@"DELETE FROM obj_publisher_subscriber
WHERE pub_type_name = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter'
AND sub_type_name = 'Privitix.Directory.Security.RoleTagWriter'
AND operation = 'Remove'
AND (SELECT COUNT(*) FROM gate_event_expression_evaluator WHERE gate_event_expression_evaluator_id = pub_id) = 0; ");

            dao.ExecuteNonQuery(
@"DELETE FROM tag_privileges_obj
WHERE obj_bo_type = 'WelmeRel.Online.Event.EventExpressionEvaluatorWriter'
AND (SELECT COUNT(*) FROM gate_event_expression_evaluator WHERE gate_event_expression_evaluator_id = obj_id) = 0; ");
        }


        /// <summary>
        /// Reads gate_record_latest rows joined to the message storage of three generations
        /// (legacy, v5 and v6) and turns each row into a GateMessageRecord paired with its
        /// timestamp.
        /// </summary>
        private class GateRecordLatestMigrator : DAOBase
        {
            private List<KeyValuePair<GateMessageRecord, DateTime>> _lstRecords;

            public GateRecordLatestMigrator() : base("gate_record_latest")
            {
            }

            public List<KeyValuePair<GateMessageRecord, DateTime>> LoadByUsersID(int iUserID)
            {
                // Only message fields in the default namespace pass the inner join, so latest
                // records for fields in other namespaces are not migrated.
                int iDefNsId = MessageNamespace.GetDefaultNamespace().ID;

                // Each COALESCE prefers the v6 value, then v5, then legacy. For example, a row
                // with v6_track_info_id and v6_sequence_num set and a matching
                // gate_message_record_v6 row takes its data and time_stamp from v6. data_int,
                // data_longtext and data_datetime come only from the legacy record.
                string strSql = "SELECT grl.*, mf.*, " + // Always get save changes only, since the promotion to V5 there is no "default value" since it's always defined with a device field on V4 and later GateServers
                    "COALESCE(gmr6.save_changes_only, gmr5.save_changes_only, gmr.save_changes_only) as save_changes_only, "
                    + "COALESCE(gmr6.data_bool, gmr5.data_bool, gmr.data_bool) as data_bool, "
                    + "COALESCE(gmr6.data_double, gmr5.data_double, gmr.data_double) as data_double, "
                    + "COALESCE(gmr6.data_text, gmr5.data_text, gmr.data_text) as data_text, "
                    + "COALESCE(tdv6.time_stamp, tdv5.time_stamp, td.time_stamp) as time_stamp,"
                    + "gmr.data_int, gmr.data_longtext, gmr.data_datetime, gmr.msg_id, "
                    + "COALESCE(grl.track_data_v5_id, gm.track_data_id) as track_data_id, "
                    + "grl.v6_track_info_id as track_info_id, grl.v6_sequence_num as sequence_num "
                    + "FROM gate_record_latest grl "
                    + "JOIN msg_field mf ON mf.msg_field_id = grl.msg_field_id AND mf.msg_ns_id = " + iDefNsId + " "
                    + "LEFT JOIN gate_message_record gmr ON gmr.msg_rec_id = grl.msg_rec_id "
                    + "LEFT JOIN gate_message gm ON gm.msg_id = gmr.msg_id "
                    + "LEFT JOIN track_data td ON td.track_data_id = gm.track_data_id "
                    + "LEFT JOIN gate_message_record_v5 gmr5 ON gmr5.track_data_id = grl.track_data_v5_id AND gmr5.msg_field_id = grl.msg_field_id "
                    + "LEFT JOIN track_data_v5 tdv5 ON tdv5.track_data_id = grl.track_data_v5_id AND grl.track_data_v5_id IS NOT NULL "
                    + "LEFT JOIN gate_message_record_v6 gmr6 ON gmr6.track_info_id = grl.v6_track_info_id AND gmr6.sequence_num = grl.v6_sequence_num AND gmr6.msg_field_id = grl.msg_field_id "
                    + "LEFT JOIN track_data_v6 tdv6 ON tdv6.track_info_id = grl.v6_track_info_id AND tdv6.sequence_num = grl.v6_sequence_num AND grl.v6_sequence_num IS NOT NULL "

                    + "WHERE grl.user_id = " + iUserID;

                Fill(strSql, "gate_record_latest");

                _lstRecords = new List<KeyValuePair<GateMessageRecord, DateTime>>();

                foreach (DataRow drGateRecord in base.DataSet.Tables["gate_record_latest"].Rows)
                {
                    DateTime dtTimeStamp = base.GetUtcDateTime("time_stamp", drGateRecord);

                    // Rows whose time_stamp is not later than DateTime.MinValue are dropped, so
                    // they never reach CurrentMessageRecords.
                    if (dtTimeStamp > DateTime.MinValue)
                    {
                        _lstRecords.Add(new KeyValuePair<GateMessageRecord, DateTime>(m_CreateBag(drGateRecord), dtTimeStamp));
                    }
                }

                return _lstRecords;
            }

            /// <summary>
            /// Picks the row converter by which storage the row came from. A non-null sequence_num,
            /// which is the alias of v6_sequence_num, selects v6. Otherwise a non-null
            /// track_data_v5_id selects v5, and otherwise the legacy converter is used. The same
            /// DataRow is passed as both row arguments.
            /// </summary>
            private GateMessageRecord m_CreateBag(DataRow drGateRecord)
            {
                if (!IsDBNull(drGateRecord, "sequence_num"))
                {
                    return WelmeRel.Online.Message.v6.DAO.GateMessageWriterDAOSQLV6.DataRowToBag(drGateRecord, drGateRecord, null);
                }
                else if (!IsDBNull(drGateRecord, "track_data_v5_id"))
                {
                    return WelmeRel.Online.Message.v5.DAO.GateMessageWriterDAOSQL.DataRowToBag(drGateRecord, drGateRecord, null);
                }
                else
                {
                    return WelmeRel.Online.Message.DAO.GateMessageWriterDAOSQL.DataRowToBag(drGateRecord, drGateRecord, null);
                }
            }
            
        }

        #region Generic, standard DAO pager that can execute customized SQL and return data readers

        /// <summary>
        /// Runs any SQL text through DAOReaderBase. Execute is an iterator, so _sql is assigned
        /// only when enumeration starts, and the base Execute reads it back through GetSqlCommand.
        /// </summary>
        private class GenericReader : DAOReaderBase
        {
            private string _sql;

            public IEnumerable<System.Data.IDataReader> Execute(string sql)
            {
                _sql = sql;

                foreach (System.Data.IDataReader dr in Execute())
                {
                    yield return dr;
                }
            }

            protected override string GetSqlCommand()
            {
                return _sql;
            }
        }

        /// <summary>
        /// Built with an empty table name; the upgrade steps use it only to run raw statements
        /// through ExecuteNonQuery.
        /// </summary>
        private class DAO : DAOBase
        {
            public DAO() : base("") { }
        }
        #endregion
        #endregion
    }
}
