using System;
using System.Reflection;
using Privitix.Serialization;
using NLog;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Represents a privilege
    /// </summary>
    [Serializable]
    [Serialize]
    public struct Privilege
    {
        static private Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A default struct: ID 0, null name, and no BO reader, so SupportInstanceLevelAccess is
        /// false for it.
        /// </summary>
        static readonly Privilege _empty = new Privilege();

        private int m_iID;
        private string m_strName;
        private string m_strDescription;
        private string m_strCategory;


        private bool m_bManagable;
        private string[] m_arrTags;

        private string m_strBOReaderAssemblyName;
        private string m_strBOReaderTypeName;

        PrivilegeKind m_Kind;

        private bool m_bApplicationLocalObjects;

        /// <summary>
        /// Configures a new privilege.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        public Privilege(string strName)
            : this(-1, strName, null, null, true, null, null, null, PrivilegeKind.Deny, false)
        {
        }

        /// <summary>
        /// Configures a new privilege.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable)
            : this(-1, strName, strDescription, strCategory, bManagable, null, null, null, PrivilegeKind.Deny, false)
        {
        }

        /// <summary>
        /// Configures a new privilege with tags.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="arrTags">Tags associated with a priviledge</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags)
            : this(-1, strName, strDescription, strCategory, bManagable, arrTags, null, null, PrivilegeKind.Deny, false)
        {
        }

        /// <summary>
        /// Configures a new privilege with an <see cref="IBORepresentationReader"/> and the default kind (Deny).
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, Type tBORepresentationReader)
            : this(strName, strDescription, strCategory, bManagable, null, tBORepresentationReader, PrivilegeKind.Deny, false)
        {
        }

        /// <summary>
        /// Configures a new privilege with tags and an <see cref="IBORepresentationReader"/>, of the default kind (Deny).
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="arrTags">Tags associated with the privilege</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, Type tBORepresentationReader)
            : this(strName, strDescription, strCategory, bManagable, arrTags, tBORepresentationReader, PrivilegeKind.Deny, false)
        {
        }

        /// <summary>
        /// Configures a new privilege and give it an <see cref="IBORepresentationReader"/> that determines
        /// the instances that this application-specific rule affects.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, Type tBORepresentationReader, PrivilegeKind kind)
            : this(strName, strDescription, strCategory, bManagable, null, tBORepresentationReader, kind, false)
        {
        }

        /// <summary>
        /// Configures a new privilege and give it an <see cref="IBORepresentationReader"/> that determines
        /// the instances that this application-specific rule affects.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, Type tBORepresentationReader, PrivilegeKind kind, bool bApplicationLocalObjects)
            : this(strName, strDescription, strCategory, bManagable, null, tBORepresentationReader, kind, bApplicationLocalObjects)
        {
        }

        /// <summary>
        /// Configures a new privilege with tags and give it an <see cref="IBORepresentationReader"/> that determines
        /// the instances that this application-specific rule affects.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="arrTags">Tags associated with the privilege</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, Type tBORepresentationReader, PrivilegeKind kind)
            : this(strName, strDescription, strCategory, bManagable, arrTags, tBORepresentationReader, kind, false)
        {
        }

        /// <summary>
        /// Configures a new privilege with tags and give it an <see cref="IBORepresentationReader"/> that determines
        /// the instances that this application-specific rule affects.
        /// </summary>
        /// <param name="strName">The privilege name.</param>
        /// <param name="strDescription">The privilege description.</param>
        /// <param name="strCategory">The category of the privilege.</param>
        /// <param name="bManagable">Whether this privilege is manageable or not by an user.</param>
        /// <param name="arrTags">Tags associated with the privilege</param>
        /// <param name="tBORepresentationReader">A <see cref="IBORepresentationReader"/> that allows BO filtering.</param>
        public Privilege(string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, Type tBORepresentationReader, PrivilegeKind kind, bool bApplicationLocalObjects)
            : this(-1, strName, strDescription, strCategory, bManagable, arrTags,
                   tBORepresentationReader == null ? null : tBORepresentationReader.Assembly.GetName().Name,
                   tBORepresentationReader == null ? null : tBORepresentationReader.FullName, kind, bApplicationLocalObjects)
        {
            // This check runs after the chained constructor has already read Assembly and FullName
            // from the type, so a wrong type fails here only after those lookups succeed.
            if (tBORepresentationReader != null && !typeof(IBORepresentationReader).IsAssignableFrom(tBORepresentationReader))
            {
                throw new ArgumentException("Parameter tBORepresentationReader must implement IBORepresentationReader");
            }
        }

        /// <summary>
        /// This constructor does not validate the reader names, so a privilege built through it can
        /// name a type that does not implement IBORepresentationReader.
        /// </summary>
        internal Privilege(int iID, string strName, string strDescription, string strCategory, bool bManagable, string[] arrTags, string strBOReaderAssemblyName, string strBOReaderTypeName, PrivilegeKind kind, bool bApplicationLocalObjects)
        {
            this.m_iID = iID;
            this.m_strName = strName;
            this.m_strDescription = strDescription;
            this.m_strCategory = strCategory;
            this.m_bManagable = bManagable;

            this.m_arrTags = arrTags;

            this.m_strBOReaderAssemblyName = strBOReaderAssemblyName;
            this.m_strBOReaderTypeName = strBOReaderTypeName;
            this.m_Kind = kind;
            this.m_bApplicationLocalObjects = bApplicationLocalObjects;
        }

        /// <summary>
        /// The privilege ID
        /// </summary>
        public int ID
        {
            get
            {
                return this.m_iID;
            }
        }

        /// <summary>
        /// The privilege name
        /// </summary>
        [Serialize]
        public string Name
        {
            get
            {
                return this.m_strName;
            }
        }

        /// <summary>
        /// The privilege description
        /// </summary>
        public string Description
        {
            get
            {
                return this.m_strDescription;
            }
        }

        /// <summary>
        /// The privilege category
        /// </summary>
        public string Category
        {
            get
            {
                return this.m_strCategory;
            }
        }

        /// <summary>
        /// Whether the privilege can be activated or deactivated by an user.
        /// </summary>
        public bool Managable
        {
            get
            {
                return this.m_bManagable;
            }
        }

        /// <summary>
        /// Tags associated with a privilege
        /// </summary>
        public string[] Tags
        {
            get
            {
                return m_arrTags;
            }
        }

        /// <summary>
        /// Assembly name of the BOReader
        /// </summary>
        internal string BOReaderAssemblyName
        {
            get
            {
                return this.m_strBOReaderAssemblyName;
            }
        }

        /// <summary>
        /// Full qualified name of the BO Reader type.
        /// </summary>
        internal string BOReaderTypeName
        {
            get
            {
                return this.m_strBOReaderTypeName;
            }
        }

        /// <summary>
        /// Kind of privilege
        /// </summary>
        public PrivilegeKind Kind
        {
            get
            {
                return this.m_Kind;
            }
        }

        /// <summary>
        /// Whether the privilege has application-specific scope or not
        /// </summary>
        public bool SupportInstanceLevelAccess
        {
            get
            {
                // Both names must be non-empty; a privilege built without a reader type has
                // neither, so it is application-wide.
                return !string.IsNullOrEmpty(this.m_strBOReaderTypeName)
                    && !string.IsNullOrEmpty(this.m_strBOReaderAssemblyName);
            }
        }

        /// <summary>
        /// Instantiates and returns an instance of the BO Reader on demand (when the privilege supports application-specific scope).
        /// </summary>
        /// <returns>The BO Reader, <c>null</c> if the privilege does not support application-specific scope.</returns>
        public IBORepresentationReader GetBORepresentationReader()
        {
            IBORepresentationReader boReader = null;

            if (this.SupportInstanceLevelAccess)
            {
                try
                {
                    Assembly aFresh = Reflection.AssemblyLoader.GetAssemblyLoader().Load(this.m_strBOReaderAssemblyName);
                    // The cast with "as" yields null when the named type is missing or is not a
                    // reader, so callers must handle null even when instance-level access is
                    // supported.
                    boReader = aFresh.CreateInstance(this.m_strBOReaderTypeName) as IBORepresentationReader;
                }
                catch (System.IO.FileNotFoundException e)
                {
                    // Only a missing assembly file is caught and logged; other load or
                    // construction failures propagate to the caller.
                    m_nlog.ErrorException(string.Format("Assembly loading error: {0}", this.m_strBOReaderAssemblyName), e);
                }
                // when the privilege supports instance level access check
                // we need to configure the reader so that it knows what privilege it is checking
                // against.

                IBORepresentationReaderByPrivilege privilegeReader = boReader as IBORepresentationReaderByPrivilege;
                // Reached also after a logged load failure, when boReader is null; the "as" cast
                // then gives null and this step is skipped.
                if (privilegeReader != null)
                {
                    // The reader gets this privilege's ID, which is -1 for privileges built
                    // through the public constructors.
                    privilegeReader.SetPrivilegeID(this.ID);
                }

            }

            return boReader;
        }

        /// <summary>
        /// Whether the privilege has application local objects.
        /// </summary>
        public bool ApplicationLocalObjects
        {
            get
            {
                return this.m_bApplicationLocalObjects;
            }
        }

        /// <summary>
        /// Generates a textual representation of the privilege.
        /// </summary>
        public override string ToString()
        {
            // Returns null for Empty or for a privilege built with a null name.
            return this.Name;
        }

        /// <summary>
        /// Compares this privilege to another object.
        /// </summary>
        /// <param name="obj">The object to compare this instance to.</param>
        /// <returns><c>true</c> if the objects are the same (same name).</returns>
        public override bool Equals(object obj)
        {
            bool bR = false;

            // Equality uses the name only and is case-sensitive, unlike FeatureCollection's
            // case-insensitive lookup, so "Edit" and "edit" are different here but the same there.
            if (obj != null
                && obj is Privilege)
            {
                // Unboxing copies the struct; ID, kind and reader fields are ignored, so two
                // privileges with the same name are equal even if they differ elsewhere.
                bR = ((Privilege)obj).Name == this.Name;
            }

            return bR;
        }

        /// <summary>
        /// Generates a hash code for this privilege.
        /// </summary>
        public override int GetHashCode()
        {
            // A null name hashes like the empty string, matching Equals, under which two
            // null-named privileges are equal.
            return this.m_strName != null ? this.m_strName.GetHashCode() : string.Empty.GetHashCode();
        }

        /// <summary>
        /// Gets an empty privilege.
        /// </summary>
        public static Privilege Empty
        {
            get
            {
                // Being a struct, each read returns a copy, so callers cannot alter the shared
                // empty value.
                return _empty;
            }
        }
    }
}
