using System;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Type gruop.
    /// </summary>
    public enum GroupType
    {
        /// <summary>
        /// Undefined covers groups of neither kind.
        /// </summary>
        BuddyList,
        CommunityGroup,
        Undefined
    }
}
