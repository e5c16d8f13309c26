/*
 * Reads the property values of objects from the property_meta and property_item tables and turns
 * each row into a PropertyItem paired with a PropertyMeta. Each public method builds its query
 * into the shared m_strSQL field, which the GetSqlCommand override returns, and then enumerates
 * Execute in a private helper, so the text must be set before the rows are read.
 * FillPropertyContainers groups containers by namespace, loads each group with one IN query and
 * pads missing properties with metadata defaults. GetPropertyItem and GetPropertyItemsDictionary
 * read one instance and use the default value when that instance has no stored row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix.DAO;
using System.Data;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Contains methods for retrieving propertyitems from
    /// the database
    /// </summary>
    public abstract class PropertyItemReaderDAO : DAOReaderBase 
    {
        /// <summary>
        /// Every loading method overwrites this before it executes, so it holds the query of the
        /// most recent call.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Retrives the propertyitems from database based on sent in 
        /// PropertyContainer.
        /// </summary>
        /// <param name="lstPropertyContainer">List of PropertyContainer</param>
        public void FillPropertyContainers(List<IPropertyContainer> lstPropertyContainer)
        {
            // A null or empty list throws ArgumentException before any query runs.
            if (lstPropertyContainer == null || (lstPropertyContainer != null && lstPropertyContainer.Count == 0))
            {
                throw new ArgumentException("The parameter lstPropertyContainer cannot be null or empty");
            }

            // Containers are grouped by namespace so that each namespace needs one load. For
            // example, containers in namespaces a, b and a give {a: [c1, c3], b: [c2]} and two
            // calls to FillPropertyContainersByNamespace.
            Dictionary<string, List<IPropertyContainer>> dicNamespaceLstPC = new Dictionary<string, List<IPropertyContainer>>();
            foreach (IPropertyContainer propCont in lstPropertyContainer)
            {
                string strNamespace = propCont.GetNamespace();
                // A container without a namespace aborts the whole call before anything has been
                // loaded.
                if (string.IsNullOrEmpty(strNamespace))
                {
                    throw new ArgumentException("The PropertyContainer Namespace cannot be null or empty");
                }

                if (!dicNamespaceLstPC.ContainsKey(strNamespace))
                {
                    dicNamespaceLstPC[strNamespace] = new List<IPropertyContainer>();
                }
                dicNamespaceLstPC[strNamespace].Add(propCont);
            }

            // Namespaces are loaded one after another, so an exception in a later namespace leaves
            // the earlier containers already filled.
            foreach (KeyValuePair<string, List<IPropertyContainer>> namespaceLstPC in dicNamespaceLstPC)
            {
                FillPropertyContainersByNamespace(namespaceLstPC.Key, namespaceLstPC.Value);
            }
        }

        /// <summary>
        /// Retrives the propertyitems from database based on sent in 
        /// PropertyContainer.
        /// </summary>
        /// <param name="strNamespace">PropContainers namespace</param>
        /// <param name="lstPropertyContainer">List of PropertyContainer</param>
        public void FillPropertyContainersByNamespace(string strNamespace, List<IPropertyContainer> lstPropertyContainer)
        {
            if(string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            if (lstPropertyContainer == null || (lstPropertyContainer != null && lstPropertyContainer.Count == 0))
            {
                throw new ArgumentException("List of IPropertyContainer cannot be null or empty");
            }

            // Instance ids are taken in list order, and duplicates are passed on as they are.
            List<int> lstInstanceIDs = lstPropertyContainer.ConvertAll<int>(delegate(IPropertyContainer propContainer)
            { return propContainer.GetInstanceID(); });


            // The result is placed directly after IN, so it has to carry its own parentheses.
            string strInstanceIDInSQLString = DAOBase.BuildWhereInSQLString(lstInstanceIDs);

            // The inner join returns only properties that have a stored property_item row for a
            // requested instance in this namespace. Properties without a stored row are added
            // later from the metadata defaults.
            m_strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type, "
            + "pi.property_item_id, pi.instance_id, pi.value "
            + "FROM property_meta pm "
            + "JOIN property_item pi ON pi.property_meta_id=pm.property_meta_id "
            + "WHERE pi.instance_id IN " + strInstanceIDInSQLString + " "
            + "AND pm.namespace='" + Privitix.DAO.DAOBase.EscapeString(strNamespace) + "'";

            // Resolves to the private overload, which runs the query just stored in m_strSQL.
            FillPropertyContainers(strNamespace, lstPropertyContainer);
        }

        /// <summary>
        /// Retrives a PropertyItem based on it's name, namespace and instanceid.
        /// </summary>
        /// <param name="strName">Name of the propertyitem</param>
        /// <param name="strNamespace">Namespace of the propertyitem</param>
        /// <param name="iInstanceID">instanceid of the propertyitem</param>
        /// <returns></returns>
        public PropertyItem GetPropertyItem(string strName, string strNamespace, int iInstanceID)
        {
            if (string.IsNullOrEmpty(strName))
            {
                throw new ArgumentException("Name cannot be null or empty");
            }

            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            // The instance filter sits inside the derived table so that the LEFT OUTER JOIN still
            // returns the meta row when this instance has no value. In that case the pi columns
            // are NULL, which signals the fallback to the default.
            m_strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type, "
            + "pi.property_item_id, pi.instance_id, pi.value FROM property_meta pm "
            + "LEFT OUTER JOIN (SELECT property_item_id, instance_id, value, property_meta_id "
            + "FROM property_item WHERE instance_id=" + iInstanceID + ") pi "
            + "ON pi.property_meta_id=pm.property_meta_id "
            + "WHERE pm.namespace='" + Privitix.DAO.DAOBase.EscapeString(strNamespace) + "' "
            + "AND pm.name='" + Privitix.DAO.DAOBase.EscapeString(strName) + "'";

            return ExecuteToPropertyItem();
        }

        /// <summary>
        /// Retrives a list of PropertyItem based on the propertycontainers namespace and instanceid.
        /// </summary>
        /// <param name="strNamespace">Namespace of the propertyitem</param>
        /// <param name="iInstanceID">instanceid of the propertyitem</param>
        /// <returns>a dictionary of PropertyItems</returns>
        public Dictionary<string, PropertyItem> GetPropertyItemsDictionary(string strNamespace, int iInstanceID)
        {
            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            // Same outer-join shape as GetPropertyItem, but without the name filter, so there is
            // one row for each property meta in the namespace.
            m_strSQL = "SELECT pm.property_meta_id, pm.name, pm.namespace, pm.default_value, pm.type, "
            + "pi.property_item_id, pi.instance_id, pi.value FROM property_meta pm "
            + "LEFT OUTER JOIN (SELECT property_item_id, instance_id, value, property_meta_id "
            + "FROM property_item WHERE instance_id=" + iInstanceID + ") pi "
            + "ON pi.property_meta_id=pm.property_meta_id "
            + "WHERE pm.namespace='" + Privitix.DAO.DAOBase.EscapeString(strNamespace) + "'";

            return ExecuteToPropertyItemDictionary(strNamespace, iInstanceID);
        }


        /// <summary>
        /// Builds a map from property name to item out of the rows of the current query.
        /// </summary>
        private Dictionary<string, PropertyItem> ExecuteToPropertyItemDictionary(string strNamespace, int iInstanceID)
        {
            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace cannot be null or empty");
            }
            Dictionary<string, PropertyItem> dicPropertyItems = new Dictionary<string, PropertyItem>();
            foreach (IDataReader reader in Execute())
            {
                object objValue = null;
                string strName = DAOReaderBase.GetString(reader, "name");
                object objDefaultValue = null;
                Type type = DAOReaderBase.GetSystemType(reader, "type");

                // A row with neither a stored instance row nor a default is skipped. For example,
                // a property with no item for this instance and a NULL default_value never appears
                // in the result.
                if (IsDBNull("instance_id") && reader.IsDBNull(reader.GetOrdinal("default_value")))
                {
                }
                else
                {
                    if (!reader.IsDBNull(reader.GetOrdinal("default_value")))
                    {
                        objDefaultValue = GetValueData(reader, "default_value", "type");
                    }

                    // No stored row exists for this instance, so the default becomes the value.
                    if (IsDBNull("instance_id"))
                    {
                        objValue = objDefaultValue;
                    }
                    else
                    {
                        objValue = GetValueData(reader, "value", "type");
                    }

                    // If the value comes out null, the property is left out of the map.
                    if (objValue != null)
                    {
                        PropertyMeta propMeta = new PropertyMeta(strName, strNamespace, objDefaultValue, type);
                        PropertyItem propItem = new PropertyItem(objValue, propMeta);
                        // Dictionary.Add throws if two rows share a name, for example two stored
                        // values for one property and instance.
                        dicPropertyItems.Add(strName, propItem);
                    }
                }
            }
            return dicPropertyItems;
        }


        /// <summary>
        /// Uses only the first row. It returns null when there is no row, when the instance has no
        /// value and the property has no default, or when the value comes out null.
        /// </summary>
        private PropertyItem ExecuteToPropertyItem()
        {
            PropertyItem propItem = null;
            foreach (IDataReader reader in Execute())
            {
                object objValue = null;
                string strName = DAOReaderBase.GetString(reader, "name");
                string strNamespace = DAOReaderBase.GetString(reader, "namespace");

                object objDefaultValue = null;

                if (!reader.IsDBNull(reader.GetOrdinal("default_value")))
                {
                    objDefaultValue = GetValueData(reader, "default_value", "type");
                }

                Type type = DAOReaderBase.GetSystemType(reader, "type");

                if (IsDBNull("instance_id") && objDefaultValue == null)
                {
                    // Leaves the method with propItem still null.
                    break;
                }
                if (IsDBNull("instance_id"))
                {
                    objValue = objDefaultValue;
                }
                else
                {
                    objValue = GetValueData(reader, "value", "type");
                }

                if (objValue != null)
                {
                    PropertyMeta propMeta = new PropertyMeta(strName, strNamespace, objDefaultValue, type);
                    propItem = new PropertyItem(objValue, propMeta);
                }
                // Any further rows are ignored.
                break;
            }
            return propItem;
        }


        /// <summary>
        /// Reads the stored values, groups them by instance id and adds default-valued items for
        /// metadata that has no stored row. Each container then receives the list for its instance.
        /// </summary>
        private void FillPropertyContainers(string strNamespace, List<IPropertyContainer> lstPropertyContainer)
        {
            if (string.IsNullOrEmpty(strNamespace))
            {
                throw new ArgumentException("Namespace cannot be null or empty");
            }

            if (lstPropertyContainer == null || (lstPropertyContainer != null && lstPropertyContainer.Count == 0))
            {
                throw new ArgumentException("List of IPropertyContainer cannot be null or empty");
            }

            // Every requested instance id is seeded first. A container with no stored rows still
            // gets a list, made up only of defaults, and the lookup at the end always finds its
            // key.
            Dictionary<int, List<PropertyItem>> dicPropertyItems = new Dictionary<int, List<PropertyItem>>();

            foreach (IPropertyContainer propContainer in lstPropertyContainer)
            {
                int iInstanceID = propContainer.GetInstanceID();
                // Containers that share an instance id share one list, so each of them receives
                // the same items.
                if (!dicPropertyItems.ContainsKey(iInstanceID))
                {
                    dicPropertyItems[iInstanceID] = new List<PropertyItem>();
                }
            }

            PropertyMetaReader propMetaReader = new PropertyMetaReader();
            
            // This metadata list is the reference set for the default padding below.
            List<PropertyMeta> lstPropMeta = propMetaReader.GetPropertyMetas(strNamespace);


            foreach (IDataReader reader in Execute())
            {
                // The IN filter excludes NULL instance ids, so each row here belongs to a
                // requested instance.
                int iInstanceID = GetInteger("instance_id");
                // Unlike default_value, the stored value is read without a DBNull check.
                object objValue = GetValueData(reader, "value", "type");
                string strName = DAOReaderBase.GetString(reader, "name");
                Type type = DAOReaderBase.GetSystemType(reader, "type");

                object objDefaultValue = null;

                if (!reader.IsDBNull(reader.GetOrdinal("default_value")))
                {
                    objDefaultValue = GetValueData(reader, "default_value", "type");
                }


                PropertyMeta propMeta = new PropertyMeta(strName, strNamespace, objDefaultValue, type);


                PropertyItem propItem = new PropertyItem(objValue, propMeta);
                if (!dicPropertyItems.ContainsKey(iInstanceID))
                {
                    dicPropertyItems[iInstanceID] = new List<PropertyItem>();
                }
                dicPropertyItems[iInstanceID].Add(propItem);
            }

            // For each instance, every meta with no matching item gets an item holding the meta's
            // default value. For example, with metas {color, size} and only color stored, size is
            // added with its default.
            List<PropertyItem> tanAddPropertyItems = null;
            foreach (List<PropertyItem> lstPropItems in dicPropertyItems.Values)
            {
                // Missing items are collected in a separate list and appended after the scan of
                // the metadata.
                tanAddPropertyItems = new List<PropertyItem>();
                foreach (PropertyMeta propMeta in lstPropMeta)
                {
                    PropertyItem propItem = lstPropItems.Find(delegate(PropertyItem pi)
                    {
                        // String.Equals compares ordinally, so a stored name that differs only in
                        // case counts as missing and gets a default item as well.
                        return pi.PropertyMeta.Name.Equals(propMeta.Name) &&
                            pi.PropertyMeta.Namespace.Equals(propMeta.Namespace);
                    });

                    if (propItem == null)
                    {
                        tanAddPropertyItems.Add(new PropertyItem(propMeta.DefaultValue, propMeta));
                    }
                }
                // The padded items are appended after the stored items, so stored values come
                // first in each list.
                lstPropItems.AddRange(tanAddPropertyItems);
            }

            foreach (IPropertyContainer propContainer in lstPropertyContainer)
            {
                // The key was seeded above for every container, so this indexer cannot miss.
                propContainer.AddProperties(dicPropertyItems[propContainer.GetInstanceID()]);
            }
        }

        /// <summary>
        /// Returns the query built by the most recent public method, or null if none has run.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
