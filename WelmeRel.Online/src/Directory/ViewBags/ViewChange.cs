using System.Collections.Generic;
using Privitix.Serialization;
using WelmeRel.Online.Directory.Net;

namespace WelmeRel.Online.Directory.ViewBags
{
    /// <summary>
    /// Describes users entering and leaving a view
    /// </summary>
    [Serialize]
    public class ViewChange
    {
        /// <summary>
        /// Users that entered the view
        /// </summary>
        [Serialize]
        public List<UserDataBag> Enter { get; set; }

        /// <summary>
        /// IDs of users that left the view
        /// </summary>
        [Serialize]
        public List<int> Leave { get; set; }
    }
}
