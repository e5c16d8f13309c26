/*
 * Reads gate_event_channel rows as EventChannel objects in three ways: all channels, those linked
 * to an application definition name, or those reached through groups for an application id. Each
 * public method stores its SQL in m_strSQL, which GetSqlCommand hands to the base Execute.
 * CreateBag turns each result row into an EventChannel. Because the methods are iterators,
 * m_strSQL is only assigned once the caller starts enumerating.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

#pragma warning disable 1591

namespace WelmeRel.Online.Event.DAO
{
    public abstract class EventChannelReaderDAOSQL : DAOReaderCache
    {
        #region constants

        private const string TABLE_EVENT_CHANNEL = "gate_event_channel";
        private const string TABLE_EVENT_CHANNEL_GROUP = "gate_event_channel_groups";
        private const string TABLE_GROUP = "groups";
        private const string TABLE_APP_DEF_EVENT_CHANNEL = "application_def_gate_event_channels";
        #endregion

        #region Fieldss
        private string m_strSQL;
        #endregion

        #region Public Methods

        public virtual IEnumerable<EventChannel> GetByApplicationDefinitionName(string strAppDefName)
        {
            // A null name becomes an empty string, and every single quote is doubled. For example,
            // a'b is sent as 'a''b'.
            m_strSQL = "SELECT ec.* FROM gate_event_channel ec JOIN application_def_gate_event_channels adec ON ec.gate_event_channel_id = adec.gate_event_channel_id WHERE adec.application_def_name = '" + (strAppDefName ?? string.Empty).Replace("'", "''") + "'";
            foreach (EventChannel channel in Execute())
            {
                yield return channel;
            }
        }
        public virtual IEnumerable<EventChannel> GetAll()
        {
            m_strSQL = "SELECT * FROM gate_event_channel";
            foreach (EventChannel channel in Execute())
            {
                yield return channel;
            }
        }

        public virtual IEnumerable<EventChannel> GetByApplication(int iAppId)
        {
            // Channels are found through gate_event_channel_groups and groups, matched on
            // groups.application_id. A channel linked to several groups of the same application is
            // returned once per link.
            m_strSQL = "SELECT ec.* FROM gate_event_channel ec JOIN gate_event_channel_groups ecg ON ecg.gate_event_channel_id = ec.gate_event_channel_id JOIN groups g ON ecg.group_id = g.group_id WHERE g.application_id = " + iAppId;
            foreach (EventChannel channel in Execute())
            {
                yield return channel;
            }
        }

        #endregion

        #region Protected & Private Methods


        protected override object CreateBag(System.Data.IDataReader reader)
        {
            // The id, name and description columns become the EventChannel's constructor
            // arguments, in that order.
            return new EventChannel(GetInteger("gate_event_channel_id"),
                                    (string) GetString("name"),
                                    (string) GetString("description"));
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        #endregion
    }

    /// <summary>
    /// Inherits the SQL unchanged.
    /// </summary>
    public class EventChannelReaderDAOMSSQL : EventChannelReaderDAOSQL
    {
    }

    public class EventChannelReaderDAOMySQL : EventChannelReaderDAOSQL
    {

    }

}
