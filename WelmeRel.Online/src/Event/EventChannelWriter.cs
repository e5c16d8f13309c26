using System;
using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Event
{
    /// <summary> Handles channels for events.
    /// <para>
    /// Create an object of this type. You can then add channels, add them to groups and resolve them.
    /// </para>
    ///</summary>
    public class EventChannelWriter : BOList
    {
        #region Constructor
        public EventChannelWriter()
        {
            this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetEventChannelWriterDAO());
        }
        #endregion


        #region Published API
        public void Add(EventChannel channel)
        {
            DAO.Add(channel);
        }
        /// <summary>
        /// Adds the channel to the group with the given group's ID.
        /// </summary>
        public void AddToGroup(EventChannel channel, Group group)
        {
            // Only the group's ID reaches the DAO; group must not be null.
            DAO.AddToGroup(channel, group.ID);
        }
        public virtual EventChannel Resolve(EventChannel channel)
        {
            return DAO.Resolve(channel);
        }
        #endregion

        #region Overrides from BOList
        protected override Type GetItemType()
        {
            return typeof(EventChannel);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null if the factory returned a DAO of a different type, and then every published call
        /// throws.
        /// </summary>
        protected virtual EventChannelWriterDAOSQL DAO
        {
            get { return this.DaoBaseObject as EventChannelWriterDAOSQL; }
        }
        #endregion
    }
}
