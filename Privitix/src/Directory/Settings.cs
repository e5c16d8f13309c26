/*
 * Holds a namespace-scoped collection of settings as a business-object list, with storage and
 * lookups delegated to a SettingsDAOSQL that a subclass installs as its DAO object. Writes,
 * removals and namespace loads run under a per-instance TimedLock, while reads and
 * ContainsValueName go straight to the DAO. Once LockNamespace has been called, the collection
 * refuses reloads by value name and loads for any namespace other than the last one loaded, and
 * Update then also ensures a DAO connection and takes the lock. ExportJSON writes the items as a
 * JSON array and leaves out keys on a fixed exclusion list.
 */
using System;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.Threading;
using Privitix.Serialization;


namespace Privitix.Directory
{
    [Serialize]
    public abstract class Settings : BOList
    {
        /// <summary>
        /// Per-instance lock: a cached instance shared across threads serializes its writes,
        /// removals, namespace loads and locked updates on it, but two different Settings objects
        /// never block each other.
        /// </summary>
        private Object m_oLock = new Object();

        /// <summary>
        /// When the namespace has been locked, the collection cannot be reloaded by value name and namespace,
        /// nor loaded for another namespace than the one it was loaded for.
        /// </summary>
        internal void LockNamespace()
        {
            _bNamespaceLocked = true;
        }

        /// <summary>
        /// Set only by LockNamespace and never cleared, so a locked collection stays locked for its
        /// lifetime.
        /// </summary>
        private bool _bNamespaceLocked = false;

        /// <summary>
        /// Typed view of the DAO object installed by the subclass; the cast throws
        /// InvalidCastException if that object is not a SettingsDAOSQL.
        /// </summary>
        private SettingsDAOSQL m_DAO
        {
            get { return (SettingsDAOSQL)DaoBaseObject; }
        }

        /// <summary>
        /// The shorter overloads fill in a null description and then bVisible false before reaching
        /// the locked four-argument SetValue.
        /// </summary>
        public void SetValue(string strValueName, Object oValue)
        {
            SetValue(strValueName, oValue, null);
        }

        public virtual void SetValue(string strValueName, Object oValue, string strDescription)
        {
            SetValue(strValueName, oValue, strDescription, false);
        }

        public virtual void SetValue(string strValueName, Object oValue, string strDescription, bool bVisible)
        {
            using (TimedLock.Lock(m_oLock))
            {
                m_DAO.SetValue(strValueName, oValue, strDescription, bVisible);
            }
        }

        [Obsolete("2016-02-18 (Used by Branding)")]
        public virtual void SetByValueNameAndNamespace(string strValueName, string strNamespace,Object oValue, string strValueType, bool bVisible, string strDescription, string[] arrCategories)
        {
            // Only the namespace the DAO is loaded for may be written: a collection loaded for
            // "welmerelserver" throws for any other namespace string, null included.
            if (m_DAO.Namespace != strNamespace)
                throw new InvalidOperationException(string.Format("Cannot set value for Namespace {0} when collection is loaded for Namespace {1}", strNamespace, m_DAO.Namespace));

            SetValue(strValueName, oValue, strDescription, bVisible);
        }

        public virtual void SetSettingsItem(SettingsItem settingsItem)
        {
            // Passes on only the item's key, value, description and visibility; its ID, type,
            // namespace, categories and BOType play no part in the write.
            SetValue(settingsItem.key, settingsItem.value, settingsItem.Description, settingsItem.Visible);
        }

        /// <summary>
        /// Every GetValue overload funnels into the four-argument form, with null for any missing
        /// BO type, cast type or default value, and none of them takes the instance lock.
        /// </summary>
        public virtual Object GetValue(string strValueName, string strBOType)
        {
            return GetValue(strValueName, strBOType, null);
        }

        public virtual Object GetValue(string strValueName, Type typeCast)
        {
            return GetValue(strValueName, null, typeCast);
        }

        public virtual Object GetValue(string strValueName, string strBOType, Type typeCast)
        {
            return GetValue(strValueName, strBOType, typeCast, null);
        }

        public virtual Object GetValue(string strValueName)
        {
            return GetValue(strValueName, null, null);
        }

        public virtual Object GetValue(string strValueName, string strBOType, Type typeCast, object oDefaultValue)
        {
            return m_DAO.GetValue(strValueName, strBOType, typeCast, oDefaultValue);
        }

        public virtual void RemoveValue(string strValueName)
        {
            using (TimedLock.Lock(m_oLock))
            {
                m_DAO.RemoveValue(strValueName);
            }
        }

        public virtual void RemoveValues(string strValueName)
        {
            using (TimedLock.Lock(m_oLock))
            {
                m_DAO.RemoveValues(strValueName);
            }
        }

        public virtual bool ContainsValueName(string strValueName)
        {
            return m_DAO.ContainsValueName(strValueName);
        }

        public override Object this[int iIndex]
        {
            // Items are read by position straight from the DAO, without the instance lock.
            get { return m_DAO[iIndex]; }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Namespace string that SettingsManager passes when it loads each of its cached settings
        /// collections.
        /// </summary>
        public static readonly string WelmeRelServerNamespace = "welmerelserver";

        public virtual void LoadByValueNameAndNamespace(string strValueName, string strNamespace)
        {
            // A locked collection rejects this reload whatever namespace or value name is passed.
            if (_bNamespaceLocked)
            {
                throw new InvalidOperationException("Cannot reload shared settings");
            }

            m_DAO.LoadByValueNameAndNamespace(strValueName, strNamespace);
        }

        /// <summary>
        /// Namespace of the last successful LoadByNamespace. It stays empty until then, so a locked
        /// collection never loaded through LoadByNamespace accepts only an empty namespace string
        /// there.
        /// </summary>
        private string _strLoadedForNamespace = string.Empty;

        public virtual void LoadByNamespace(string strNamespace)
        {
            // Reloading the same namespace is still allowed when locked; only a different
            // namespace throws.
            if (_bNamespaceLocked == true && strNamespace != _strLoadedForNamespace)
            {
                throw new InvalidOperationException("Cannot load shared settings for another Namespace.");
            }

            using (TimedLock.Lock(m_oLock))
            {
                m_DAO.LoadByNamespace(strNamespace);
                // Recorded inside the lock and only after the DAO load returns, so a load that
                // throws leaves the previous namespace recorded.
                _strLoadedForNamespace = strNamespace;
            }
        }

        protected override Type GetItemType()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void Update()
        {
            // Locked collections are the shared cached ones, so saving one first ensures a DAO
            // connection and then runs under the instance lock; unlocked ones call the base update
            // directly.
            if (_bNamespaceLocked)
            {
                DAOFactory.EnsureConnection();

                using (TimedLock.Lock(m_oLock))
                {
                    base.Update();
                }
            }
            else
            {
                base.Update();
            }
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively by Array.IndexOf, and any setting whose
        /// key matches is left out of the JSON export.
        /// </summary>
        private static readonly string[] BLACK_LISTED_SITE_SETTINGS = new string[] { "DAO_KEY", "AES_KEY" };

        protected override void ExportJSON(Jayrock.Json.Conversion.ExportContext context, Jayrock.Json.JsonWriter writer)
        {

            writer.WriteStartArray();

            // Each element is unboxed to SettingsItem. For example, an item keyed "AES_KEY" gives
            // index 1 and is skipped, while a key absent from the list gives -1 and is serialized.
            foreach (Privitix.Directory.SettingsItem setting in this)
            {
                //Serialize all settings unless blacklisted
                if(Array.IndexOf(BLACK_LISTED_SITE_SETTINGS, setting.key) == -1)
                    Privitix.Serialization.Json.Serialize(setting, writer);
            }

            writer.WriteEndArray();
        }
    }
}
