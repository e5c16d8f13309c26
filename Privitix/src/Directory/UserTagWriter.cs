/*
 * Writes a user tag and its user memberships through a SQL DAO, then acts once the enclosing
 * transaction finishes. Update snapshots the DAO's current and original user IDs before
 * base.Update. It then registers transaction-done callbacks. On success these refresh
 * UserTagStore, for exact UserTagWriter instances only, and signal per-user added and removed
 * events computed as differences of the two snapshots. Remove captures the tag before deletion and
 * signals object removal and a tag-deleted event. That event also bumps the archive revision of
 * each of the tag's users. Three nested domain event classes rebuild their fields from the
 * signaled argument arrays, accepting object[] or int[].
 */
using System;
using System.Collections.Generic;
using Privitix.Archiving;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.DomainEvent;
using Privitix.ObjectEvent;
using Privitix.Scripting;
using Privitix.Templating;
using NLog;

namespace Privitix.Directory
{
    public class UserTagWriter : TagWriter, IApplicationAwarePublisher, ISignalError, IScriptAppReferable
    {
        #region Old events

        /// <summary>
        /// These strings are both the operation names passed to ObjectEventManager.Signal and the
        /// keys in the nested classes' ObjectEvent attributes. The values differ from the constant
        /// names, and changing a value changes what subscribers are matched on.
        /// </summary>
        public const string USER_TAG_ADDED_TRN_COMPLETE = "RoleTagAdded";
        public const string USER_TAG_REMOVED_TRN_COMPLETE = "RoleTagRemoved";
        public const string ROLE_TAG_DELETED_TRN_COMPLETE = "RoleTagDeleted";

        #endregion Old events

        #region public

        /// <summary>
        /// Initializes a new instance of the <see cref="UserTagWriter"/> class.
        /// </summary>
        public UserTagWriter() : this(UserTagKind.Normal)
        {
        }

        /// <summary>
        /// Membership snapshots taken by Update and diffed by GetUpdateArguments. Both start empty,
        /// so before the first non-removing Update the diff yields no added or deleted users.
        /// </summary>
        private List<int> m_lstOriginalUserIDs = new List<int>();
        private List<int> m_lstNewUserIDs = new List<int>();

        /// <summary>
        /// Filled by Remove for exact UserTagWriter instances, before base.Remove runs. Update's
        /// success callback then removes that tag from UserTagStore. It stays null for subclasses,
        /// and UserTagStore.Remove returns early on null.
        /// </summary>
        private UserTag m_tagRemoved = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserTagWriter"/> class.
        /// </summary>
        /// <param name="kind">Kind of the tag.</param>
        public UserTagWriter(UserTagKind kind)
        {
            // The kind lives on the DAO rather than in this object; UserTagKind, UserIDs and ToTag
            // all read it back from there.
            DAO.UserTagKind = kind;
        }

        /// <summary>
        /// Sets the DAO.
        /// </summary>
        protected override void SetDAO()
        {
            SetDaoObject(DirDAOFactory.GetDAOFactory().GetUserTagWriterDAO());
        }

        /// <summary>
        /// Gets the user IDs.
        /// </summary>
        /// <value>The user IDs.</value>
        public virtual List<int> UserIDs
        {
            get
            {
                // Only an exact UserTagWriter applies the kind check. A Normal tag returns the
                // DAO's list; any other kind returns a fresh empty list, so such a tag exposes no
                // members. Subclasses get the DAO's list whatever the kind.
                if (GetType() == typeof(UserTagWriter))
                {
                    if (UserTagKind == UserTagKind.Normal)
                    {
                        return DAO.UserIDs;
                    }
                    return new List<int>();
                }
                return DAO.UserIDs;
            }
        }

        /// <summary>
        /// Gets the kind of the tag.
        /// </summary>
        /// <value>The kind of the tag.</value>
        public UserTagKind UserTagKind
        {
            get { return DAO.UserTagKind; }
        }

        /// <summary>
        /// Gets the DAO.
        /// </summary>
        /// <value>The DAO.</value>
        protected virtual UserTagWriterDAOSQL DAO
        {
            get { return (UserTagWriterDAOSQL)DaoBaseObject; }
        }

        public override void Remove()
        {
            // Taken before base.Remove, while ID, kind and users are still loaded. GetType
            // equality rather than "is" leaves subclasses out.
            if (GetType().Equals(typeof(UserTagWriter)))
                m_tagRemoved = ToTag();
                
            ObjectEventManager _manager = new ObjectEventManager();
            // Both signals, including the tag-deleted one that walks UserIDs for revision updates,
            // go out before base.Remove.
            _manager.Signal(this, OBJECT_EVENT_OPERATION_REMOVE, ID);
            m_NotifySubscribers(0, ROLE_TAG_DELETED_TRN_COMPLETE);
            base.Remove();
        }

        /// <summary>
        /// Converts to tag.
        /// </summary>
        /// <returns></returns>
        public virtual UserTag ToTag()
        {
            // UserIDs follows the property's kind rule, so an exact UserTagWriter of a non-Normal
            // kind produces a tag with an empty user list.
            return new UserTag(ID, Name, Description, ApplicationID, UserTagKind, UserIDs);
        }

        /// <summary>
        /// Loads the name of the by.
        /// </summary>
        /// <param name="strTagName">Name of the tag.</param>
        /// <param name="iApplicationID">The application ID.</param>
        public virtual void LoadByName(string strTagName, int iApplicationID)
        {
            DAO.LoadByName(strTagName, iApplicationID);
        }

        /// <summary>
        /// Loads the name of the by application and ID.
        /// </summary>
        /// <param name="iApplicationID">The application ID.</param>
        /// <param name="iID">The ID.</param>
        public virtual void LoadByApplicationAndID(int iApplicationID, int iID)
        {
            DAO.LoadByApplicationAndID(iApplicationID, iID);
        }

        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            // Kind is written only for an exact UserTagWriter; ImportObjectDataXML reads it back
            // under the same check, defaulting to Normal when the value is absent.
            if (GetType().Equals(typeof(UserTagWriter)))
            {
                writer.WriteValue("UserTagKind", UserTagKind);
            }
        }

        #region ISerializePrivitixTemplate Members

        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            if (GetType().Equals(typeof(UserTagWriter)))
            {
                DAO.UserTagKind = node.ReadValue<UserTagKind>("UserTagKind", UserTagKind.Normal);
            }
        }

        #endregion

        #endregion public

        /// <summary>
        /// Gets the update arguments.
        /// </summary>
        /// <returns></returns>
        protected override List<object> GetUpdateArguments()
        {
            // Two arrays are always appended after the base arguments: users added, then users
            // deleted. Both are empty when the tag is being removed or is not Normal.
            var _list = base.GetUpdateArguments();


            var _lstAdd = new List<int>();
            var _lstDelete = new List<int>();


            // Set difference by Contains. For example, original {1,2,3} and new {2,3,4} give add
            // {4} and delete {1}. A user listed twice in the new snapshot and absent from the
            // original is added twice.
            if (!IsRemoved && !IsMarkedForRemoval)
            {
                if (UserTagKind == UserTagKind.Normal)
                {
                    // New users, compared against the user set when the
                    // object was first loaded
                    foreach (int iNewUserID in m_lstNewUserIDs)
                    {
                        if (!m_lstOriginalUserIDs.Contains(iNewUserID))
                            _lstAdd.Add(iNewUserID);
                    }

                    // Remove users, compared against the user set when the
                    // object was first loaded
                    foreach (int iOldUserID in m_lstOriginalUserIDs)
                    {
                        if (!m_lstNewUserIDs.Contains(iOldUserID))
                            _lstDelete.Add(iOldUserID);
                    }
                }
            }

            _list.Add(_lstAdd.ToArray());
            _list.Add(_lstDelete.ToArray());

            return _list;
        }

        public override void Update()
        {
            // Captured into locals before base.Update, so the callbacks, which run after the
            // transaction, use the state from before the write.
            bool bIsRemoving = IsRemoved || IsMarkedForRemoval;
            bool bIsNew = IsNew;

            // On removal the snapshots are left as they were, and GetUpdateArguments ignores them
            // in that case anyway.
            if (!bIsRemoving)
            {
                // keep list of users
                m_lstNewUserIDs = new List<int>(DAO.UserIDs);
                m_lstOriginalUserIDs = new List<int>(DAO.OriginalUserIDs);
            }

            base.Update();

            //UserTags
            if (GetType().Equals(typeof(UserTagWriter)))
            {
                // Runs only after a successful transaction. A removal drops the tag captured by
                // Remove; otherwise the fresh ToTag result is stored, with bIsNew choosing an Add
                // or Update change event in the store.
                TransactionDoneHelper.OnTransactionDone(delegate(Transaction trans, bool success)
                {
                    if (success)
                    {
                        if (bIsRemoving)
                            UserTagStore.GetInstance().Remove(m_tagRemoved);
                        else
                        UserTagStore.GetInstance().Put(ToTag(), bIsNew);
                    }
                });
            }

            TransactionDoneHelper.OnTransactionDone(delegate(Transaction trans, bool success)
            {
                // Member notifications are sent only for a successful, non-removing update;
                // removal is announced by Remove itself.
                if (!bIsRemoving & success)
                {
                    m_NotifyUserModifications();
                }
            });
        }

        /// <summary>
        /// Notify the users if they had been added to Tags and Removed from Tags.
        /// </summary>
        private void m_NotifyUserModifications()
        {
            // Get the users that have been added / deleted under this object.
            List<object> lstArgument = GetUpdateArguments();
            // GetUpdateArguments is rerun on the saved snapshots; the "as int[]" casts skip any
            // entry that is not an int array.
            if (lstArgument.Count > 0)
            {
                int[] arrNewUserIDs = lstArgument[0] as int[];
                if (arrNewUserIDs != null)
                {
                    foreach (var iNewUserID in arrNewUserIDs)
                    {
                        m_NotifySubscribers(iNewUserID, USER_TAG_ADDED_TRN_COMPLETE);
                    }
                }
            }
            if (lstArgument.Count > 1)
            {
                int[] arrDeletedUserIDs = lstArgument[1] as int[];
                if (arrDeletedUserIDs != null)
                {
                    foreach (var iDeletedUserID in arrDeletedUserIDs)
                    {
                        m_NotifySubscribers(iDeletedUserID, USER_TAG_REMOVED_TRN_COMPLETE);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the event payload. For added or removed users it is [ApplicationID, user ID, tag
        /// ID], the order the nested events read back. For a deleted tag it is [tag ID]. Any other
        /// operation string signals an empty payload.
        /// </summary>
        private void m_NotifySubscribers(int iUserID, string strOperation)
        {
            List<Object> lstOperation = new List<object>();

            // Notify subscribers.
            if (strOperation.Equals(USER_TAG_ADDED_TRN_COMPLETE) ||
                strOperation.Equals(USER_TAG_REMOVED_TRN_COMPLETE))
            {
                lstOperation.Add(ApplicationID);
                lstOperation.Add(iUserID);
                lstOperation.Add(ID);

                // Update the user's revision
                new ArchiveObjectManager().UpdateRevision(iUserID, "WelmeRel.Online.GateUser", true);
            }
            else if (strOperation.Equals(ROLE_TAG_DELETED_TRN_COMPLETE))
            {
                lstOperation.Add(ID);

                // Update the revision of every user in the tag
                foreach (int i_iUserID in UserIDs)
                {
                    // A new ArchiveObjectManager is made for each member, so a tag with N users
                    // makes N revision updates.
                    new ArchiveObjectManager().UpdateRevision(i_iUserID, "WelmeRel.Online.GateUser", true);
                }
            }

            // The list is sent as object[]. FromObjectEventArg converts it to int[] before reading it.
            ObjectEventManager manager = new ObjectEventManager();
            manager.Signal(this, strOperation, lstOperation.ToArray());
        }

        private static int[] m_ToIntArray(object arg)
        {
            // An object[] is converted element by element with Convert.ToInt32; for example a
            // boxed long 7 becomes 7, and an out-of-range value throws OverflowException.
            // Otherwise arg is returned as int[], which is null for null or any other type.
            object[] _objs = arg as object[];
            if (_objs == null)
                return arg as int[];
            int[] _ints = new int[_objs.Length];
            for (int i = 0; i < _objs.Length; i++)
                _ints[i] = Convert.ToInt32(_objs[i]);
            return _ints;
        }

        /// <summary>
        /// The exception is thrown again rather than handled; subclasses can override this to
        /// change that.
        /// </summary>
        public virtual void OnError(Exception ex, string strOperation)
        {

            throw ex;
        }
        

        public string FriendlyTypeName { get { return "Tag"; } }


        #region Nested type: UserTagAddedDomainEvent

        /// <summary>
        ///   A user was added to a tag
        /// </summary>
        [ObjectEvent(typeof(UserTagWriter), USER_TAG_ADDED_TRN_COMPLETE)]
        public sealed class UserTagAddedDomainEvent : DomainObjectEventBase
        {
            #region member variables

            #endregion

            #region constructors

            public UserTagAddedDomainEvent()
            {
                Reset();
            }

            /// <summary>
            /// The parameter order (tag, application, user) differs from the payload order
            /// (application, user, tag).
            /// </summary>
            public UserTagAddedDomainEvent(int iID, int iApplicationID, int iUserID)
            {
                ID = iID;
                ApplicationID = iApplicationID;
                UserID = iUserID;
            }

            #endregion

            #region properties

            #endregion

            #region methods

            /// <summary>
            /// Reset runs first, so missing trailing elements stay 0. For example, {5, 9} gives
            /// ApplicationID 5, UserID 9 and ID 0, and null or empty input leaves all three at 0.
            /// </summary>
            public override void FromObjectEventArg(object arg)
            {
                Reset();
                int[] _args = m_ToIntArray(arg);
                if ((_args == null) || (_args.Length == 0))
                    return;

                if (_args.Length > 0)
                {
                    ApplicationID = _args[0];
                }
                if (_args.Length > 1)
                {
                    UserID = _args[1];
                }
                if (_args.Length > 2)
                {
                    ID = _args[2];
                }
            }

            /// <summary>
            /// Same order as the payload m_NotifySubscribers builds, so a round trip through
            /// FromObjectEventArg restores every field.
            /// </summary>
            public override object ToObjectEventArg()
            {
                return new Object[] { ApplicationID, UserID, ID };
            }


            private void Reset()
            {
                ApplicationID = 0;
                UserID = 0;
                ID = 0;
            }

            #endregion

            #region assessors
            public int ID { get; private set; }
            public int ApplicationID { get; private set; }
            public int UserID { get; private set; }
            #endregion
        }

        #endregion

        #region Nested type: UserTagRemovedDomainEvent

        /// <summary>
        ///   A user was removed from a tag
        /// </summary>
        [ObjectEvent(typeof(UserTagWriter), USER_TAG_REMOVED_TRN_COMPLETE)]
        public sealed class UserTagRemovedDomainEvent : DomainObjectEventBase
        {
            #region member variables

            #endregion

            #region constructors

            public UserTagRemovedDomainEvent()
            {
                Reset();
            }

            public UserTagRemovedDomainEvent(int iID, int iApplicationID, int iUserID)
            {
                ID = iID;
                ApplicationID = iApplicationID;
                UserID = iUserID;
            }

            #endregion

            #region properties

            #endregion

            #region methods

            /// <summary>
            /// Same layout and zero defaults as the added event: application, user, tag.
            /// </summary>
            public override void FromObjectEventArg(object arg)
            {
                Reset();
                int[] _args = m_ToIntArray(arg);
                if ((_args == null) || (_args.Length == 0))
                    return;

                if (_args.Length > 0)
                {
                    ApplicationID = _args[0];
                }
                if (_args.Length > 1)
                {
                    UserID = _args[1];
                }
                if (_args.Length > 2)
                {
                    ID = _args[2];
                }
            }

            public override object ToObjectEventArg()
            {
                return new Object[] { ApplicationID, UserID, ID };
            }


            private void Reset()
            {
                ApplicationID = 0;
                UserID = 0;
                ID = 0;
            }

            #endregion

            #region assessors
            public int ID { get; private set; }
            public int ApplicationID { get; private set; }
            public int UserID { get; private set; }
            #endregion
        }

        #endregion

        #region Nested type: RoleTagDeletedDomainEvent

        /// <summary>
        ///   A tag was deleted
        /// </summary>
        [ObjectEvent(typeof(UserTagWriter), ROLE_TAG_DELETED_TRN_COMPLETE)]
        public sealed class RoleTagDeletedDomainEvent : DomainObjectEventBase
        {
            #region member variables

            #endregion

            #region constructors

            public RoleTagDeletedDomainEvent()
            {
                Reset();
            }

            public RoleTagDeletedDomainEvent(int iID)
            {
                ID = iID;
            }

            #endregion

            #region properties

            #endregion

            #region methods

            /// <summary>
            /// Only the first element is read as the tag ID, and any extra elements are ignored.
            /// </summary>
            public override void FromObjectEventArg(object arg)
            {
                Reset();
                int[] _args = m_ToIntArray(arg);
                if ((_args == null) || (_args.Length == 0))
                    return;

                if (_args.Length > 0)
                {
                    ID = _args[0];
                }
            }

            public override object ToObjectEventArg()
            {
                return new Object[] { ID };
            }


            private void Reset()
            {
                ID = 0;
            }

            #endregion

            #region assessors
            public int ID { get; private set; }
            #endregion
        }

        #endregion

        #region configuration stuff

        /// <summary>
        /// The permission configuration
        /// </summary>
        public static class Configuration
        {
            /// <summary>
            /// Fixed identifiers for the permission configuration; anything compared against them
            /// depends on these exact values.
            /// </summary>
            public static readonly Guid All = new Guid("9d47ad6f-84e6-4e7a-9464-702315e87e09");

            public static readonly Guid Me = new Guid("b5a2b14f-2deb-497d-8d2b-6da326e36e50");
        }

        #endregion
    }
}
