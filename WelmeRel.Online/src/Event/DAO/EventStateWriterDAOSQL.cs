/*
 * Stages inserts and updates of gate_event_state rows, using the name as the key. Add fills the
 * table once per instance. It then overwrites the description on the row with a matching name, or
 * appends a new row. New rows receive negative keys until they are saved.
 */
using System;
using System.Data;
using Privitix.DAO;

#pragma warning disable 1591
namespace WelmeRel.Online.Event.DAO
{
    public abstract class EventStateWriterDAOSQL : DAOList
    {
        #region Constants

        private const string TABLE_NAME = "gate_event_state";

        #endregion

        #region Fields

        /// <summary>
        /// After the first Add loads the table, later calls work only on the in-memory copy.
        /// </summary>
        bool m_bIsLoaded = false;

        #endregion

        #region Constructors

        public EventStateWriterDAOSQL() : base(TABLE_NAME)
        {
            // New rows get the keys -1, -2 and so on before saving.
            DataSet.Tables[TABLE_NAME].Columns["gate_event_state_id"].AutoIncrement = true;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_state_id"].AutoIncrementSeed = -1;
            DataSet.Tables[TABLE_NAME].Columns["gate_event_state_id"].AutoIncrementStep = -1;
        }

        #endregion

        #region Public Methods

        public virtual void Add(EventState eventState)
        {
            if (!m_bIsLoaded)
                LoadAll();


            DataRow dr = FindRow(TABLE_NAME, delegate(DataRow row)
            {
                // This comparison is ordinal and case-sensitive, so names differing only in case
                // are kept as separate states.
                return GetString("name", row) == eventState.Name;
            });

            if (dr == null)
            {
                dr = DataSet.Tables[TABLE_NAME].NewRow();
            }

            SetString(dr, "name", eventState.Name);
            SetString(dr, "description", eventState.Description);

            // Only a newly created row is Detached. A row found by name is already in the table.
            if (dr.RowState == DataRowState.Detached)
                DataSet.Tables[TABLE_NAME].Rows.Add(dr);

        }

        #endregion

        #region Protected & Private Methods

        protected virtual void LoadAll()
        {
            Fill("SELECT * FROM gate_event_state", TABLE_NAME);
            m_bIsLoaded = true;
        }

        #endregion
    }

    public class EventStateWriterDAOMSSQL : EventStateWriterDAOSQL
    {
        protected override Type GetItemType()
        {
            throw new NotImplementedException("Not implemented");
        }
    }

    public class EventStateWriterDAOMySQL : EventStateWriterDAOSQL
    {
        protected override Type GetItemType()
        {
            throw new NotImplementedException("Not implemented");
        }
    }
}
