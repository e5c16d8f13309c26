using Privitix.DAO;
using Privitix.Link.DAO;
using System.Xml.Serialization;
using Privitix.Serialization;		
	
namespace Privitix.Link
{
	/// <summary>
    /// Link component propagated with more information than <see cref="LinkItemBag"/>. Full business object (BO). BOs wrapped in this type can be stored in the <see cref="LinkSet"/> and persisted in the database.
    /// </summary>
    [Serialize]
	public class LinkItem : BOItem, ILinkable
	{
        /// <summary>
        /// Valid only because the constructor always sets a LinkItemDAO.
        /// </summary>
        private Privitix.Link.DAO.LinkItemDAO m_DAO
        {
            get { return (Privitix.Link.DAO.LinkItemDAO)DaoBaseObject; }
        }

        public LinkItem()
        {
            this.SetDaoObject(new Privitix.Link.DAO.LinkItemDAO());
        }

        /// <summary>
        /// Not marked for serialization, unlike StringID and FriendlyName, so it is left out of
        /// serialized output.
        /// </summary>
        public int ApplicationID
        {
            get { return m_DAO.ApplicationID; }
            set { m_DAO.ApplicationID = value; }
        }

        [Serialize]
        public string StringID
        {
            get { return m_DAO.StringID; }
            set { m_DAO.StringID = value; }
        }

        [Serialize]
        public string FriendlyName
        {
            // FriendlyName is stored in the DAO's Name field.
            get { return m_DAO.Name; }
            set { m_DAO.Name = value; }
        }


        public void LoadByStringID(string strID)
        {
            m_DAO.LoadByStringID(strID);
        }
        
        public LinkableType GetLinkableType() {
            // Resolution of the type record is left to LinkableTypeManager rather than read from
            // the DAO.
            return LinkableTypeManager.GetLinkableType(this);
        }


        public override string BOType
        {
            get { return base.BOType; }
        }

        public LinkItemBag ToBag()
        {
            return new LinkItemBag(ID, ApplicationID, StringID, FriendlyName);
        }

        public ILinkable NewInstance()
        {
            return new LinkItem();
        }
		
	}
}
