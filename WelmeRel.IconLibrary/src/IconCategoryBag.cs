/*
 * Carries one icon category for views and serialization, and names IconCategoryWriter as the
 * business type it stands for. Name, Description, ID and icon count are settable and serialized.
 * The owning application's ID and name are read-only and can only be given through the
 * constructors; the parameterless constructor leaves them at 0 and "".
 */
using System;
using System.Collections.Generic;
using Privitix;
using Privitix.DAO;
namespace WelmeRel.IconLibrary
{
    [Privitix.Serialization.SerializeAttribute]
    public class IconCategoryBag : Privitix.Web.ViewBag, IBORepresentation
    {
        #region Properties

        [Privitix.Serialization.SerializeAttribute("id")]
        public int ID { get; set; }

        [Privitix.Serialization.SerializeAttribute("nrOfIcons")]
        public int NrOfIcons { get; set; }

        [Privitix.Serialization.SerializeAttribute]
        [Privitix.Validation.Client.RequiredAttribute]
        public String Name { get; set; }

        [Privitix.Serialization.SerializeAttribute]
        public String Description { get; set; }
        #endregion

        #region Members
        /// <summary>
        /// Defaults to 0, which is the value the rest of the library uses for categories that
        /// belong to no application.
        /// </summary>
        private Int32 m_iApplicationID = 0;

        /// <summary>
        /// There is no setter, so bags built by object initializers or the parameterless
        /// constructor always report 0 here.
        /// </summary>
        public Int32 ApplicationID 
        {
            get { return m_iApplicationID; }
        }

        public string ApplicationName 
        {
            get { return m_iApplicationName; }
        }
        private string m_iApplicationName = "";


        /// <summary>
        /// Starts as an empty list on every instance; nothing in this class fills it.
        /// </summary>
        public List<IconBag> tempIcons = new List<IconBag>();
        #endregion
        #region Constructor
        public IconCategoryBag(Int32 iID, Int32 iApplicationID, String strName, 
        String strDescription, string strApplicationName)
        {
            ID = iID;
            m_iApplicationID = iApplicationID;    
            Name = strName;            
            Description = strDescription;
            m_iApplicationName = strApplicationName;
            
        }

        /// <summary>
        /// Same as the five-argument form except that ApplicationName stays "".
        /// </summary>
        public IconCategoryBag(Int32 iID, Int32 iApplicationID, String strName,
        String strDescription)
        {
            ID = iID;
            m_iApplicationID = iApplicationID;
            Name = strName;
            Description = strDescription;

        }

        public IconCategoryBag() { }

        #endregion

        #region IBORepresentation Members
        public Type RepresentingBOType
        {
            get { return typeof(IconCategoryWriter); }
        }

        #endregion
    }

}
