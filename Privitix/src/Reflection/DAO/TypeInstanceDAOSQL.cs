using System;

using Privitix.DAO;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// Base DAO of a loadable type instance (plug-in row). The subclass adds its own table with
    /// AddTable; the first table added becomes the base table, and its type_id column points at
    /// the loadable_type row of the instance's type.
    /// </summary>
    public abstract class TypeInstanceDAOSQL : DAOItem
    {
        private const string LOADABLE_TYPE_TABLE = "loadable_type";

        /// <summary>
        /// The runtime type given by SetAssemblyInfo; null when the DAO was created without one.
        /// </summary>
        private Type m_typeInstance = null;

        /// <summary>
        /// type_id of m_typeInstance in loadable_type, 0 until it has been looked up.
        /// </summary>
        private int m_iResolvedTypeID = 0;

        #region Constructors
        protected TypeInstanceDAOSQL()
            : this(false)
        {
        }

        protected TypeInstanceDAOSQL(bool bPooled)
            : base(null, bPooled)
        {
        }

        protected TypeInstanceDAOSQL(PoolingMode pMode)
            : base(null, pMode)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// The type_id of the row. A row that has none yet gets the ID of the type given by
        /// SetAssemblyInfo, so new instances know their type before they are saved.
        /// </summary>
        public virtual int TypeID
        {
            get
            {
                int iTypeID = GetInteger("type_id");
                if (iTypeID == 0 && m_typeInstance != null)
                {
                    iTypeID = m_ResolveTypeID();
                }
                return iTypeID;
            }
            set
            {
                SetInteger("type_id", value);
            }
        }

        /// <summary>
        /// Full type name of the instance: the stored type when the row has a type_id, otherwise
        /// the type given by SetAssemblyInfo (null when neither is known).
        /// </summary>
        public virtual string TypeName
        {
            get
            {
                string strTypeName = null;
                int iTypeID = GetInteger("type_id");
                if (iTypeID != 0)
                {
                    object oTypeName = ExecuteScalar("SELECT type_name FROM " + LOADABLE_TYPE_TABLE + " WHERE type_id = " + iTypeID);
                    strTypeName = (oTypeName == null || oTypeName == DBNull.Value) ? null : oTypeName.ToString();
                }
                else if (m_typeInstance != null)
                {
                    strTypeName = m_typeInstance.FullName;
                }
                return strTypeName;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tells the DAO which concrete type it stores, so the matching loadable_type row can be
        /// found for new rows.
        /// </summary>
        public void SetAssemblyInfo(Type typeInstance)
        {
            if (m_typeInstance != typeInstance)
            {
                m_iResolvedTypeID = 0;
            }
            m_typeInstance = typeInstance;
        }

        /// <summary>
        /// A new row without type_id is given the type_id of the type set by SetAssemblyInfo
        /// before it is inserted. A subclass that overrides TypeID keeps the type elsewhere, so its
        /// row is left alone.
        /// </summary>
        public override void Update()
        {
            if (m_typeInstance != null && !m_IsTypeIDOverridden() && IsBaseNew && GetInteger("type_id") == 0)
            {
                int iTypeID = m_ResolveTypeID();
                if (iTypeID != 0)
                {
                    SetInteger("type_id", iTypeID);
                }
            }
            base.Update();
        }

        private bool m_IsTypeIDOverridden()
        {
            return GetType().GetProperty("TypeID").DeclaringType != typeof(TypeInstanceDAOSQL);
        }

        private int m_ResolveTypeID()
        {
            if (m_iResolvedTypeID == 0)
            {
                object oTypeID = ExecuteScalar("SELECT type_id FROM " + LOADABLE_TYPE_TABLE +
                    " WHERE assembly_name = '" + EscapeString(m_typeInstance.Assembly.GetName().Name) + "'" +
                    " AND type_name = '" + EscapeString(m_typeInstance.FullName) + "'");
                if (oTypeID != null && oTypeID != DBNull.Value)
                {
                    m_iResolvedTypeID = Convert.ToInt32(oTypeID);
                }
            }
            return m_iResolvedTypeID;
        }
        #endregion
    }
}
