/*
 * Keeps in-memory copies of gate_event_channel and gate_event_channel_groups and stages changes
 * against them. Add loads the channel table once, then updates the row with the same name or
 * appends a new one, so the name acts as the key. AddToGroup loads the link table once and appends
 * a channel/group pair only if it is missing. Resolve finds a loaded channel by name and returns
 * it with its ID. No method in this class sends the staged rows to the database.
 */
using System;
using System.Data;
using Privitix.DAO;

#pragma warning disable 1591

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// Create a new channel or add a channel to a group.
    /// This DAO Class only inserts data and doesn't remove anything.
    /// </summary>
    public abstract class EventChannelWriterDAOSQL : DAOList
    {
        #region constants

        private const string TABLE_NAME = "gate_event_channel";
        private const string TABLE_GATE_EVENT_CHANNEL_GROUPS = "gate_event_channel_groups";

        #endregion

        #region Fields

        /// <summary>
        /// Each flag makes its table load at most once per instance, so rows stored elsewhere later
        /// are not seen.
        /// </summary>
        bool m_bIsLoaded = false;
        bool m_bIsChannelGroupLoaded = false;

        #endregion

        #region Constructors

        /// <summary>
        /// The link table is added alongside the base table so AddToGroup can fill and extend it.
        /// </summary>
        public EventChannelWriterDAOSQL() : base(TABLE_NAME)
        {
            AddTable(TABLE_GATE_EVENT_CHANNEL_GROUPS);
            // New channel rows get the keys -1, -2 and so on until they are saved.
            DataSet.Tables[TABLE_NAME].Columns["gate_event_channel_id"].AutoIncrement = true;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_channel_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_channel_id"].AutoIncrementStep = -1;
        }

        #endregion

        #region Public Methods

        public virtual void Add(EventChannel channel)
        {
            // Load all data if not already loaded.
            if (!m_bIsLoaded)
            {
                LoadAll();
            }

            // The names are compared with C# string equality, which is ordinal and case-sensitive,
            // so "Alarm" and "alarm" become two rows.
            DataRow dr = FindRow(TABLE_NAME, delegate(DataRow row)
            {
                return GetString("name", row) == channel.Name;
            });
            if (dr == null)
            {
                dr = DataSet.Tables[TABLE_NAME].NewRow();
            }

            SetString(dr, "name", channel.Name);
            SetString(dr, "description", channel.Description);

            // Only a freshly created row is Detached. A row found above already belongs to the
            // table, and its new values are enough.
            if (dr.RowState == DataRowState.Detached)
                DataSet.Tables[TABLE_NAME].Rows.Add(dr);
        }

        /// <summary>
        /// Adds a channel to a group
        /// </summary>
        /// <param name="iGroupId">ID of the row in the table "groups" that shows what group the channel will be added to.</param>
        public void AddToGroup(EventChannel channel, int iGroupId)
        {
            if (!m_bIsChannelGroupLoaded)
                m_LoadEventChannelGroupTable();

            // The link uses channel.ID exactly as passed. The caller must supply an object that
            // carries the stored ID, such as the result of Resolve.
            DataRow dr = FindRow(TABLE_GATE_EVENT_CHANNEL_GROUPS, delegate(DataRow row)
            {
                return GetInteger("gate_event_channel_id", row) == channel.ID && GetInteger("group_id", row) == iGroupId;
            });
            // Calling this twice with the same channel and group adds just one row.
            if (dr == null)
            {
                dr = DataSet.Tables[TABLE_GATE_EVENT_CHANNEL_GROUPS].NewRow();
                SetInteger(dr, "gate_event_channel_id", channel.ID);
                SetInteger(dr, "group_id", iGroupId);
                DataSet.Tables[TABLE_GATE_EVENT_CHANNEL_GROUPS].Rows.Add(dr);
            }
        }

        /// <summary>
        /// Resolves a event channel by name among the loaded channels.
        /// </summary>
        /// <returns>
        /// Channel if it exist in the database otherwise <code>null</code>
        /// </returns>
        public virtual EventChannel Resolve(EventChannel channel)
        {
            // Resolve never loads data itself. Before the first Add, the channel table is empty
            // and this returns null.
            EventChannel returnObject = null;

            DataRow dr = FindRow(TABLE_NAME, delegate(DataRow row)
            {
                return channel.Name == GetString("name", row);
            });
            if (dr != null)
            {
                // The ID comes from the row, so a channel added but not yet saved resolves with a
                // negative key such as -1. The description is taken from the argument, not from
                // the row.
                returnObject =
                    new EventChannel(GetInteger("gate_event_channel_id", dr), channel.Name, channel.Description);
            }

            return returnObject;
        }

        #endregion

        #region Protected & Private Methods

        protected virtual void LoadAll()
        {
            Fill("SELECT * FROM gate_event_channel", TABLE_NAME);
            m_bIsLoaded = true;
        }

        void m_LoadEventChannelGroupTable()
        {
            Fill("SELECT * FROM gate_event_channel_groups", TABLE_GATE_EVENT_CHANNEL_GROUPS);
            m_bIsChannelGroupLoaded = true;
        }

        #endregion

    }

    public class EventChannelWriterDAOMSSQL : EventChannelWriterDAOSQL
    {
        protected override Type GetItemType()
        {
            throw new NotImplementedException("Not implemented");
        }
    }

    public class EventChannelWriterDAOMySQL : EventChannelWriterDAOSQL
    {
        protected override Type GetItemType()
        {
            throw new NotImplementedException("Not implemented");
        }
    }
}
