using System;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Type of administrator rights.
    /// 
    /// Note: this enum must match tbl_member xml schema.
    /// </summary>
    public enum AdminRight
    {
        /// <summary>
        /// The member names must stay in line with the tbl_member XML schema.
        /// </summary>
        Owner,
        Member,
        Pending,
        Prospect,
        Moderator,
        Undefined
    }
}
