/*
 * Holds a read-only, serializable snapshot of a script application, built by ScriptApp.ToBag from
 * its ID, owning application ID, name, description and role IDs. The constructor sets each value
 * once, and getters then expose it, with the ID serialized under the name id.
 */
using System.Collections.Generic;
using Privitix.Templating;
using Privitix.Serialization;
using Privitix.DAO;
using Privitix.ObjectEvent;
using Privitix.Reflection;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// See class ScriptApp.
    /// </summary>
    [Serialize]
    public class ScriptAppBag
    {
        #region Private Members

        private int _iID;
        private int _iApplicationID;
        private string _strName;
        private string _strDescription;
        /// <summary>
        /// Never null after construction, because the constructor substitutes an empty array for a
        /// null argument.
        /// </summary>
        private int[] _arrRoleIDs;

        #endregion

        #region Constructors

        public ScriptAppBag(int iID, int iApplicationID, string strName, string strDescription, IEnumerable<int> arrRoleIDs)
        {
            _iID = iID;
            _iApplicationID = iApplicationID;
            // Name and description are stored without checks, so they may be null.
            _strName = strName;
            _strDescription = strDescription;
            // The role IDs are copied into a new array, so later changes to the source do not
            // affect the bag; null becomes an empty array.
            _arrRoleIDs = arrRoleIDs != null ? new List<int>(arrRoleIDs).ToArray() : new int[0];

        }

        #endregion

        #region Properties

        [Serialize("id")]
        public int ID
        {
            get
            {
                return _iID;
            }
        }

        [Serialize]
        public string Name
        {
            get
            {
                return _strName;
            }
        }

        [Serialize]
        public string Description
        {
            get
            {
                return _strDescription;
            }
        }

        [Serialize]
        public int ApplicationID
        {
            get
            {
                return _iApplicationID;
            }
        }

        [Serialize]
        public int[] RoleIDs
        {
            get
            {
                // Returns the bag's own array, so a caller that changes its elements changes what
                // the bag holds.
                return _arrRoleIDs;
            }
        }

        #endregion
    }
}
