using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Threading;
using NLog;

namespace Privitix.Link
{
    /// <summary>
    /// Registers linkable BO types in link_type and keeps them cached by ID. The cache is loaded on
    /// first use and loaded again by Reload, or when a type or ID is asked for that it lacks.
    /// </summary>
    public static class LinkableTypeManager
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private static readonly object m_oLock = new object();

        /// <summary>
        /// All registered types by ID, deleted ones included so old link records still resolve.
        /// </summary>
        private static Dictionary<int, LinkableType> m_dicTypes = null;

        /// <summary>
        /// Adds the type of linkable to link_type, or marks it not deleted again if it is already
        /// there. Call Reload afterwards to refresh the cache.
        /// </summary>
        public static void Register(ILinkable linkable)
        {
            Type type = linkable.GetType();

            LinkableType? existing = null;
            foreach (LinkableType lt in new LinkableTypeReader().GetAll(true))
            {
                if (lt.Type == type)
                {
                    existing = lt;
                    break;
                }
            }

            LinkableTypeWriter writer = new LinkableTypeWriter();
            if (existing.HasValue)
            {
                if (!existing.Value.Deleted)
                {
                    return;
                }
                writer.LoadByID(existing.Value.ID, true);
            }
            else
            {
                writer.TypeName = type.FullName;
                writer.AssemblyName = type.Assembly.GetName().Name;
            }
            writer.Deleted = false;
            writer.Update();

            m_nlog.Info("Registered linkable type {0}", type.FullName);
        }

        /// <summary>
        /// Loads the cache again from the database.
        /// </summary>
        public static void Reload()
        {
            Dictionary<int, LinkableType> dicTypes = new Dictionary<int, LinkableType>();
            foreach (LinkableType lt in new LinkableTypeReader().GetAll(true))
            {
                dicTypes[lt.ID] = lt;
            }

            using (TimedLock.Lock(m_oLock, "LinkableTypeManager.Reload"))
            {
                m_dicTypes = dicTypes;
            }
        }

        /// <summary>
        /// The registered types that are not marked deleted.
        /// </summary>
        public static List<LinkableType> GetAll()
        {
            List<LinkableType> lstTypes = new List<LinkableType>();
            foreach (LinkableType lt in m_GetTypes().Values)
            {
                if (!lt.Deleted)
                {
                    lstTypes.Add(lt);
                }
            }
            return lstTypes;
        }

        /// <summary>
        /// The type with this ID; ID 0 gives LinkableType.Null (no type).
        /// </summary>
        public static LinkableType GetLinkableType(int iID)
        {
            if (iID == 0)
            {
                return LinkableType.Null;
            }

            LinkableType lt;
            if (!m_GetTypes().TryGetValue(iID, out lt))
            {
                Reload();
                if (!m_GetTypes().TryGetValue(iID, out lt))
                {
                    throw new NotFoundException(string.Format("Linkable type with ID = {0} was not found", iID));
                }
            }
            return lt;
        }

        /// <summary>
        /// The registered type of linkable: its own type, else the nearest registered base class.
        /// </summary>
        public static LinkableType GetLinkableType(ILinkable linkable)
        {
            LinkableType? lt = m_FindByType(linkable.GetType());
            if (!lt.HasValue)
            {
                Reload();
                lt = m_FindByType(linkable.GetType());
                if (!lt.HasValue)
                {
                    throw new NotFoundException(string.Format("Linkable type {0} is not registered", linkable.GetType().FullName));
                }
            }
            return lt.Value;
        }

        private static LinkableType? m_FindByType(Type type)
        {
            Dictionary<int, LinkableType> dicTypes = m_GetTypes();
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (LinkableType lt in dicTypes.Values)
                {
                    if (!lt.Deleted && lt.Type == t)
                    {
                        return lt;
                    }
                }
            }
            return null;
        }

        private static Dictionary<int, LinkableType> m_GetTypes()
        {
            Dictionary<int, LinkableType> dicTypes;
            using (TimedLock.Lock(m_oLock, "LinkableTypeManager.m_GetTypes"))
            {
                dicTypes = m_dicTypes;
            }
            if (dicTypes == null)
            {
                Reload();
                using (TimedLock.Lock(m_oLock, "LinkableTypeManager.m_GetTypes"))
                {
                    dicTypes = m_dicTypes;
                }
            }
            return dicTypes;
        }
    }
}
