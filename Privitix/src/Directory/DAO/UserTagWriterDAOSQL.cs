/*
 * Fits the shared tag writer to user tags: member rows go to tag_users keyed by user_id, and the
 * tag type is UserTag. UserIDs and OriginalUserIDs expose the base ChildObjectIDs and
 * OriginalChildObjectIDs under user names.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
    public class UserTagWriterDAOSQL : TagWriterDAOSQL
    {
        public UserTagWriterDAOSQL() { }

        protected override string ChildTableName
        {
            get { return "tag_users"; }
        }

        protected override string ChildObjectIDColumn
        {
            get { return "user_id"; }
        }

        protected override Type TagType
        {
            get { return typeof(UserTag); }
        }

        public List<int> UserIDs
        {
            get { return base.ChildObjectIDs; }
        }

        public List<int> OriginalUserIDs
        {
            get { return base.OriginalChildObjectIDs; }
        }

        /// <summary>
        /// Get/Set the kind of this role tag. If tag is All Users, this value will be ignored.
        /// </summary>
        public UserTagKind UserTagKind
        {
            // The kind is stored as an integer in the role_tag_kind column and cast back to
            // UserTagKind when read.
            get { return (UserTagKind)GetInteger("role_tag_kind"); }
            set { SetInteger("role_tag_kind", (int)value); }
        }
    }
}
