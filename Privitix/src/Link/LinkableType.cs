using System;
using System.Collections.Generic;
using System.Reflection;

using Privitix.DAO;
using Privitix.Link.DAO;
using Privitix.Serialization;


namespace Privitix.Link
{
	/// <summary>
	/// An instance of the type id returned by <see cref="ILinkable.GetLinkableType"/>, describing possible links for that BO instance.<br/>
    /// Note: These are available without having to load the linked BO types in memory.
    /// </summary>
    [Serialize]
	public struct LinkableType
	{
        private int m_iID;
        private bool m_bDeleted;
        private ILinkable m_instance;

        /// <summary>
        /// Types built through this overload are never marked deleted.
        /// </summary>
        internal LinkableType(int iID, string strTypeName, string strAssemblyName) : this(iID, strTypeName, strAssemblyName, false) {
        }

        internal LinkableType(int iID, string strTypeName, string strAssemblyName, bool bDeleted) {
            m_iID = iID;
            m_bDeleted = bDeleted;
            // Loads the assembly and creates a sample instance at construction; fails if the
            // assembly cannot be found or the type does not implement ILinkable.
            m_instance = (ILinkable)Assembly.Load(strAssemblyName).CreateInstance(strTypeName);
        }

        [Serialize("id")]
        public int ID {
            get { return m_iID; }
        }

        /// <summary>
        /// Throws on Null, since the default struct has no sample instance.
        /// </summary>
        public System.Type Type {
            get { return m_instance.GetType(); }
        }

        public bool Deleted {
            get { return m_bDeleted; }
        }

        /// <summary>
        /// Delegates to the sample instance's own factory, so each linkable type decides how new
        /// objects are made.
        /// </summary>
        public ILinkable NewInstance() {
            return m_instance.NewInstance();
        }

        /// <summary>
        /// A default struct with ID zero, not deleted and no instance; Type and NewInstance cannot
        /// be used on it.
        /// </summary>
        public static LinkableType Null {
            get { return new LinkableType(); }
        }
	}


    /// <summary>
    /// Utility class for loading the linkable types in a Privitix application.
    /// </summary>
    internal class LinkableTypeReader : BOReaderBase
    {
        /// <summary>
        /// Casts the base DAO each time; valid only because the constructor always sets a
        /// LinkableTypeReaderDAOSQL.
        /// </summary>
        private Privitix.Link.DAO.LinkableTypeReaderDAOSQL m_DAO
        {
            get { return (Privitix.Link.DAO.LinkableTypeReaderDAOSQL)DaoBaseObject; }
        }

        internal LinkableTypeReader()
        {
            DaoBaseObject = new Privitix.Link.DAO.LinkableTypeReaderDAOSQL();
        }

        /// <summary>
        /// Gets all the linkable types for the application that are not marked as deleted.
        /// </summary>
        internal List<LinkableType> GetAll() {
            return this.GetAll(false);
        }

        /// <summary>
        /// Gets all the linkable types for the application.
        /// </summary>
        internal List<LinkableType> GetAll(bool bIncludeDeleted)
        {
            return this.m_DAO.GetAll(bIncludeDeleted);
        }
    }



    /// <summary>
    /// Implements a type which describes linkable BO types in a Privitix application.
    /// </summary>
    internal class LinkableTypeWriter : BOItem
    {

        internal LinkableTypeWriter()
        {
            // The DAO must be set here, before any property or LoadByID call, or the cast in DAO
            // fails.
            this.SetDaoObject(new LinkableTypeWriterDAOSQL());
        }


        /// <summary>
        /// Gets the DAO in the right format.
        /// </summary>
        protected virtual LinkableTypeWriterDAOSQL DAO
        {
            get { return (LinkableTypeWriterDAOSQL)DaoBaseObject; }
        }


        /// <summary>
        /// Do a load on the object by ID..
        /// </summary>
        public void LoadByID(int iID, bool bIncludeDeleted)
        {
            this.DAO.LoadByID(iID, bIncludeDeleted);
        }

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        public string TypeName
        {
            get { return this.DAO.TypeName; }
            set { this.DAO.TypeName = value; }
        }

        /// <summary>
        /// Gets or sets whether the type have been marked as deleted.
        /// </summary>
        public bool Deleted
        {
            get { return this.DAO.Deleted; }
            set { this.DAO.Deleted = value; }
        }

        /// <summary>
        /// Gets or sets the assembly name.
        /// </summary>
        public string AssemblyName
        {
            get { return this.DAO.AssemblyName; }
            set { this.DAO.AssemblyName = value; }
        }

    }
}
