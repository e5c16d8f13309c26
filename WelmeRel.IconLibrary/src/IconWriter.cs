using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Validation.Client;
using WelmeRel.IconLibrary.DAO;

namespace WelmeRel.IconLibrary
{
    /// <summary>
    /// IconWriter business object class
    /// Note: DO NOT MODIFY this class (modifications will be overwritten upon Gateway z-update)
    /// For extending functionality use partial class or class inheritance
    /// </summary>
    public class IconWriter : BOItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public IconWriter()
        {
            // Every property below reads and writes through this DAO, so it must be set before any
            // property is touched.
            SetDaoObject(new IconWriterDAO());
        }

        /// <summary>
        /// IconWriter DAO class object
        /// NOTE: use carefully. This will expose underlying database variables
        /// Business objects should not be dependant on a specific database structure
        /// </summary>
        public IconWriterDAO DAO
        {
            // The cast holds only while the DAO set in the constructor stays an IconWriterDAO.
            get { return (IconWriterDAO)DaoBaseObject; }
        }

        /// <summary>
        /// Gets or sets the icon X offset
        /// </summary>
        public int IconOffsetX
        {
            get { return DAO.IconOffsetX; }
            set { DAO.IconOffsetX = value; }
        }

        /// <summary>
        /// Gets or sets the icon Y offset
        /// </summary>
        public int IconOffsetY
        {
            get { return DAO.IconOffsetY; }
            set { DAO.IconOffsetY = value; }
        }

        /// <summary>
        /// Gets or sets the icon category ID
        /// </summary>
        public int IconCategoryID
        {
            get { return DAO.IconCategoryID; }
            set { DAO.IconCategoryID = value; }
        }

        /// <summary>
        /// Gets or sets the icon ID
        /// </summary>
        public int IconID
        {
            get { return DAO.IconID; }
            set { DAO.IconID = value; }
        }

        /// <summary>
        /// Gets or sets a flag determining if the icon is rotatable or not.
        /// </summary>
        public bool Rotatable
        {
            get { return DAO.Rotatable; }
            set { DAO.Rotatable = value; }
        }

        /// <summary>
        /// Gets or sets name of the icon
        /// </summary>
        public string IconName
        {
            get { return DAO.IconName; }
            set { DAO.IconName = value; }
        }

        /// <summary>
        /// Gets or sets icon GUID
        /// </summary>
        public string IconGuid
        {
            get { return DAO.IconGuid; }
            set { DAO.IconGuid = value; }
        }

        /// <summary>
        /// Gets or sets the icon
        /// </summary>
        public byte[] File
        {
            get { return DAO.File; }
            set { DAO.File = value; }
        }

        /// <summary>
        /// Gets or sets icon file type. PNG for instance
        /// </summary>
        public string FileType
        {
            get { return DAO.FileType; }
            set { DAO.FileType = value; }
        }

        /// <summary>
        /// Fills this object from the row whose icon_guid matches; the value is escaped before it
        /// goes into the SQL text.
        /// </summary>
        public void LoadByGuid(string GUID)
        {
            DAO.LoadByGuid(GUID);
        }

        /// <summary>
        /// Fills this object from the row whose icon_name matches; the value is escaped before it
        /// goes into the SQL text.
        /// </summary>
        public void LoadByName(string name)
        {
            DAO.LoadByName(name);
        }

        /// <summary>
        /// Clears all icons in a category
        /// </summary>
        /// <param name="iCategoryID">ID of the category to clear</param>
        public void Clear(int iCategoryID)
        {
            // Deletes every icon row in the category; the category row itself stays in place.
            DAO.Clear(iCategoryID);
        }

        /// <summary>
        /// Converts the business object to an IconBag.
        /// </summary>
        public IconBag ToBag()
        {
            // File, IconID and Rotatable are not copied, so the bag carries no image data, no row
            // ID and the default for Rotatable.
            IconBag ibReturn = new IconBag();
            ibReturn.CategoryID = this.IconCategoryID;
            ibReturn.IconName = this.IconName;
            ibReturn.IconGUID = this.IconGuid;
            ibReturn.IconOffsetX = this.IconOffsetX;
            ibReturn.IconOffsetY = this.IconOffsetY;
            ibReturn.FileType = this.FileType;
            return ibReturn;
        }

    }
}
