/*
 * Writes new event states through a DAO that the constructor obtains from the factory; Add hands
 * each state straight to that DAO.
 */
using System;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Event.DAO;


namespace WelmeRel.Online.Event
{
    /// <summary>
    /// A class for changing the event state.
    /// </summary>
    public class EventStateWriter : BOList
    {
        #region Constructors
        public EventStateWriter()
        {
            // The DAO must be set here, before Add is called, because the DAO property reads it
            // back from DaoBaseObject.
            this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventStateWriterDAO());
        }

        #endregion

        #region Published API

        /// <summary>
        /// Add a new event state.
        /// </summary>
        public void Add(EventState msgField)
        {
            this.DAO.Add(msgField);
        }
        #endregion

        #region Overrides from BOList
        protected override Type GetItemType()
        {
            return typeof(EventState);
        }
        #endregion

        #region properties
        protected virtual EventStateWriterDAOSQL DAO
        {
            // The as cast yields null if the stored DAO is of another type, and Add would then
            // throw NullReferenceException.
            get { return this.DaoBaseObject as EventStateWriterDAOSQL; }
        }
        #endregion
    }
}
