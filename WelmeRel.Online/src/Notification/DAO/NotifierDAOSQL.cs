/*
 * Loads one row of the notifier table by its ID and exposes its columns as typed properties.
 * LoadByID fills the parent table and throws when no row matches. Each property then reads or
 * writes that same row through GetString, SetString, GetInteger and SetInteger, so a row must be
 * loaded or new first. CommandNotifierDAOSQL derives from it and adds child tables, using
 * PARENT_TABLE_NAME to pick out parent rows.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Notification.DAO
{
    /// <summary>
    /// Base DAO for the notifier table; all notifier DAOs share one row per notifier keyed by
    /// notifier_id.
    /// </summary>
    public class NotifierDAOSQL : TypeInstanceDAOSQL
    {
        public NotifierDAOSQL()
            : this(false)
        {
        }

        /// <summary>
        /// Protected so that derived DAOs can match table names and build relations against the
        /// parent table.
        /// </summary>
        protected const string PARENT_TABLE_NAME = "notifier";

        public NotifierDAOSQL(bool bPooled)
            : base(bPooled)
        {
            AddTable(PARENT_TABLE_NAME);
        }

        /// <summary>
        /// This override does not call base.LoadByID; CommandNotifierDAOSQL resets its tag cache
        /// and then calls this one.
        /// </summary>
        public override void LoadByID(int iID)
        {
            this.Fill("SELECT * FROM " + PARENT_TABLE_NAME + " WHERE notifier_id = " + iID);
            // A missing notifier raises NotFoundException rather than returning an empty object.
            if (IsBaseEmpty)
                throw new NotFoundException(string.Format("Notifier with ID = {0} was not found in DB", iID));
        }

        //
        // Properties
        //

        public virtual string Name
        {
            get { return GetString(PARENT_TABLE_NAME, "name"); }
            set { SetString(PARENT_TABLE_NAME, "name", value); }
        }

        public virtual int ApplicationID
        {
            get { return GetInteger(PARENT_TABLE_NAME, "application_id"); }
            set { SetInteger(PARENT_TABLE_NAME, "application_id", value); }
        }

        public Notifier.NotificationMode Mode
        {
            // The enum is stored as its integer value; the cast does no range check, so an
            // unlisted stored number gives an undefined Mode value.
            get { return (Notifier.NotificationMode)GetInteger(PARENT_TABLE_NAME, "notification_mode"); }
            set { SetInteger(PARENT_TABLE_NAME, "notification_mode", (int)value); }
        }

        public virtual string NotifierGroup
        {
            // Stored in the "namespace" column.
            get { return GetString(PARENT_TABLE_NAME, "namespace"); }
            set { SetString(PARENT_TABLE_NAME, "namespace", value); }
        }

        protected override bool CanUseQueryCache
        {
            get
            {
                return true;
            }
        }
    }
}
