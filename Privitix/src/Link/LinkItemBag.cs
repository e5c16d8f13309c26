/*
 * Carries a read-only snapshot of a link item's ID, application ID, string ID and friendly name,
 * set once by the constructor and exposed through getters marked for the Serialize attribute;
 * LinkItem.ToBag builds one from its current values.
 */
using System;

using Privitix.DAO;
using Privitix.Link.DAO;
using System.Xml.Serialization;
using Privitix.Serialization;		
	
namespace Privitix.Link
{
	/// <summary>
    /// Contains minimum information needed to describe a BO Type.
	/// </summary>
    [Serialize]
	public struct LinkItemBag
	{
        private int m_iID;
        private int m_iApplicationID;
        private string m_strID;
        private string m_strFriendlyName;

        public LinkItemBag(int iID, int iApplicationID, string strID, string strFriendlyName)
        {
            m_iID = iID;
            m_iApplicationID = iApplicationID;
            m_strID = strID;
            m_strFriendlyName = strFriendlyName;
        }

        /// <summary>
        /// Serialized under the name id, while the other properties pass no name to Serialize.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize]
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        [Serialize]
        public string FriendlyName
        {
            get { return m_strFriendlyName; }
        }

        [Serialize]
        public string StringID
        {
            get { return m_strID; }
        }

        [Serialize]
        public string LinkableType
        {
            // Always reports the full name of LinkItem, whatever values the bag holds.
            get { return typeof(LinkItem).FullName; }
        }
	}
}
