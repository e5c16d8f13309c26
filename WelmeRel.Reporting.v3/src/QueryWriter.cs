/*
 * Saves a Query through a SQL data-access object, using the reporting template system for export
 * and import. The constructor first loads any stored record that matches the query: by ID, by name
 * within its scope, or by name for system queries. It then copies the in-memory query's fields
 * over the loaded ones. Update saves, clears the CachedQueryReader cache, writes the assigned ID
 * back to the query and rebuilds speed-query storage tables when the version changes. Export and
 * import write the name, scope, both SQL dialects, parameters and speed-query indexes as XML
 * elements and read them back.
 */
using System;
using System.Collections;

using Privitix.Templating;
using WelmeRel.Reporting.v3.Provider;
using Privitix.DAO;
using WelmeRel.Reporting.v3.DAO;
using Privitix.Reflection;
using System.Collections.Generic;

namespace WelmeRel.Reporting.v3
{
    public class QueryWriter : BOItem, ITemplate
    {
        /// <summary>
        /// The in-memory query this writer was built from. It is null when the parameterless
        /// constructor is used, which is why Remove, Update and VersionUpdated check it.
        /// </summary>
        Query query;
        /// <summary>
        /// When set, replaces the base class's TemplateGuid.
        /// </summary>
        Guid? m_guid = null;
        public QueryWriter() : base()
        {
            // The DAO property casts DaoBaseObject, so this must run before any DAO access.
            SetDaoObject(new QueryWriterDAOSQL()); 
        }
        public QueryWriter(Query query)
            : base()
        {
            if (query == null) throw new ArgumentNullException("query", "query is null."); 
            SetDaoObject(new QueryWriterDAOSQL());

            // Loading happens before the field copies below, so the query's values replace the
            // loaded ones. When no branch matches (ID 0, no scope and not a SystemQuery), the DAO
            // keeps its fresh state.
            if (query.ID > 0)
            {
                LoadByID(query.ID);
            }
            else if (!String.IsNullOrEmpty(query.ScopeID))
            {
                LoadByName(query.Name, query.ScopeID);
            }
            else if (query is SystemQuery)
            {
                LoadByName(query.Name);
            }
         
            this.query = query;
            DAO.Name = query.Name;
            DAO.ScopeID = query.ScopeID;
            DAO.QueryText = query.QueryText;
            DAO.IsInternal = query.IsInternal;
            // The full type name is stored without an assembly. Later code compares it to
            // typeof(...).FullName or passes it to Type.GetType, which resolves such names only in
            // the calling assembly or mscorlib.
            DAO.Type = query.GetType().FullName;
            DAO.Parameters = query.Parameters;
            DAO.BOField = query.BOField;

            SpeedQuery spq = query as SpeedQuery;
            if(spq != null)
            {
                // Cleared first so that indexes loaded from the stored record do not remain next
                // to the query's own indexes.
                DAO.ClearIndexes(); 
                foreach (Index ind in spq.Indexes)
                {
                    DAO.AddIndex(ind);
                }
            }
        }
        public QueryWriter(Query query, Guid guid) : this(query)
        {
            if (query == null) throw new ArgumentNullException("query", "query is null."); 
            m_guid = guid;
        }

        public void LoadByName(string strName)
        {
            DAO.LoadByName(strName);
        }
        public void LoadByName(string strName, string strScopeID)
        {
            DAO.LoadByName(strName, strScopeID);
        }
        public string Name
        {
            get { return DAO.Name; }
            set { if(value == null) throw new ArgumentNullException("value", "value is null."); DAO.Name = value; }
        }
        public string ScopeID
        {
            get { return DAO.ScopeID; }
            set { if (value == null) throw new ArgumentNullException("value", "value is null."); DAO.ScopeID = value; }
        }

        public override void Remove()
        {
            Remove(false);
        }

        public void DeleteScope(string strScopeID)
        {
            DAO.DeleteScope(strScopeID);
            // Cached readers would otherwise keep returning queries from the deleted scope.
            CachedQueryReader.ClearCache();
        }

        public void DeleteOrphans()
        {
            DAO.DeleteOrphans();
            CachedQueryReader.ClearCache();
        }
        /// <summary>
        /// Unless forced, this throws ReportingDependencyException as soon as the query returns any
        /// dependent query; the loop body throws on its first pass. A writer without a query skips
        /// the check.
        /// </summary>
        public void Remove(bool bForce)
        {
            if (!bForce && query != null)
            {
                foreach(Query queryDependent in query.GetDependentQueries())
                {
                    throw new ReportingDependencyException(query.ToString() + " cannot be removed until no other queries depends upon it"); 
                }
            }
            base.Remove();
        }

        
        /// <summary>
        /// The order matters. base.Update saves, so DAO.ID and the version fields are current
        /// afterwards. The cache is cleared so readers see the new row. The query gets the assigned
        /// ID, which matters for a newly inserted query.
        /// </summary>
        public override void Update()
        {            
            base.Update();
            CachedQueryReader.ClearCache();
            if (query != null)
            {
                query.ID = DAO.ID; 
            }
            VersionUpdated(DAO.UpdatedVersion, DAO.Version, DAO.IsBaseRemoved); 
        }
        /// <summary>
        /// Keeps the speed-query table in step with the version. Example: old 3, new 4, not removed
        /// drops table v3, clears checkpoints, then drops and recreates v4. Old 0, new 1 skips the
        /// v0 drop. Removed drops the old table and clears checkpoints but creates nothing. An
        /// unchanged version only rebuilds its current table.
        /// </summary>
        void VersionUpdated(int iOldVersion, int iNewVersion, bool bRemoved)
        {
            if (query != null && !bRemoved)
            {
                query.Version = iNewVersion;
            }
            
            
            SpeedQuery spq = null; 
            if (query != null)
            {
                spq = query as SpeedQuery;                
            }
            else
            {
                // Without an in-memory query, the stored type name decides whether this is a speed
                // query, and the query is reloaded by ID.
                Type type = Type.GetType(DAO.Type);
                if (type != null && typeof(SpeedQuery).IsAssignableFrom(type))
                {
                    spq = new QueryReader().GetQuery(DAO.ID) as SpeedQuery;
                }
            }
            if (spq != null)
            {
                SpeedQueryDataStore speedTable = new SpeedQueryDataStore();
                if (bRemoved || !(iOldVersion == iNewVersion))
                {
                    if (iOldVersion > 0)
                    {
                        speedTable.DropTable(spq.Name, iOldVersion);
                    }                    
                    new QueryStateWriter().ClearCheckpoints(spq); ;
                    
                }
                if (!bRemoved)
                {
                    // Dropping first means a save with an unchanged version rebuilds the table
                    // from the current schema and indexes.
                    speedTable.DropTable(spq.Name, iNewVersion);
                    speedTable.CreateTable(spq.Name, iNewVersion, new List<DbColumn>(spq.DefaultColumns), spq.ExecuteSchema(), new List<Index>(spq.Indexes));
                }
            }
        }

        /// <summary>
        /// Returns true only if both type_name and assembly_name are present and the type resolves
        /// to a ReportSqlParameter subtype. It tries the assembly-qualified name first, e.g.
        /// "X.Param, A", and then searches loaded assemblies whose simple name is A.
        /// </summary>
        static bool m_isParameterType(Dictionary<string, object> props)
        {
            object typeName, assemblyName;
            if (!props.TryGetValue("type_name", out typeName) || !props.TryGetValue("assembly_name", out assemblyName)) return false;
            string strTypeName = Convert.ToString(typeName);
            string strAssemblyName = Convert.ToString(assemblyName);
            if (String.IsNullOrEmpty(strTypeName)) return false;

            Type type = Type.GetType(strTypeName + ", " + strAssemblyName, false);
            if (type == null)
            {
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (assembly.GetName().Name == strAssemblyName)
                    {
                        type = assembly.GetType(strTypeName, false);
                        if (type != null) break;
                    }
                }
            }
            return type != null && typeof(ReportSqlParameter).IsAssignableFrom(type);
        }

        /// <summary>
        /// Each element is cast to KeyValuePair&lt;string, string&gt;, so a sequence of any other
        /// element type throws at run time.
        /// </summary>
        static void m_writeProperties(TemplateXmlWriter writer, IEnumerable properties)
        {
            foreach (KeyValuePair<string, string> prop in properties)
            {
                writer.WriteValue(prop.Key, prop.Value);
            }
        }

        protected override Guid TemplateGuid
        {
            get
            {
                if (m_guid.HasValue) return m_guid.Value;
                return base.TemplateGuid;
            }
        }


        /// <summary>
        /// The element names written here (Name, ScopeID, QueryText for the MySQL text,
        /// QueryTextAlt1 for T-SQL, IsInternal, Type, and the parameter keys) are the names
        /// ImportObjectDataXML reads back. They must change together.
        /// </summary>
        public void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteStartElement("Query");
            KeyValuePair<string, string>[] properties = {
                            new KeyValuePair<string, string>("Name", DAO.Name), 
                            new KeyValuePair<string, string>("ScopeID", DAO.ScopeID),
                            new KeyValuePair<string, string>("QueryText", DAO.QueryText.MySQL),
                            new KeyValuePair<string, string>("QueryTextAlt1", DAO.QueryText.TSQL),
                            new KeyValuePair<string, string>("IsInternal", Convert.ToString(DAO.IsInternal)), 
                            new KeyValuePair<string, string>("Type", DAO.Type)                           
            };
            m_writeProperties(writer, properties);

            writer.WriteStartElement("Parameters");
            foreach (ReportSqlParameter parameter in DAO.Parameters)
            {
                Dictionary<string, string> param_props = new Dictionary<string, string>();
                // type_name and assembly_name are what m_isParameterType needs on import to
                // resolve the parameter class.
                param_props.Add("type_name", parameter.GetType().FullName);
                param_props.Add("assembly_name", parameter.GetType().Assembly.GetName().Name);
                param_props.Add("param_name", parameter.Name);
                param_props.Add("multi", Convert.ToString(parameter.MultiValue));
                object obj = String.Empty;
                // The optional field values are written only when the parameter has them, so on
                // import they are absent rather than empty.
                if (parameter.Fields.TryGetValue("value_field", out obj))
                {
                    param_props.Add("value_field", Convert.ToString(obj));
                }
                obj = String.Empty;
                if (parameter.Fields.TryGetValue("label_field", out obj))
                {
                    param_props.Add("label_field", Convert.ToString(obj));
                }
                obj = String.Empty;
                if (parameter.Fields.TryGetValue("user_def_value", out obj))
                {
                    param_props.Add("user_def_value", Convert.ToString(obj));
                }
                obj = String.Empty;
                if (parameter.Fields.TryGetValue("custom_value", out obj))
                {
                    param_props.Add("custom_value", Convert.ToString(obj));
                }
                param_props.Add("data_type", parameter.DataType.FullName);
                param_props.Add("default_value", Convert.ToString(parameter.DefaultValue));


                writer.WriteStartElement("Parameter");
                m_writeProperties(writer, param_props);                
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            Type type = Type.GetType(DAO.Type);
            // Only speed-query types get an Indexes element.
            if (type != null && typeof(SpeedQuery).IsAssignableFrom(type))
            {
                writer.WriteStartElement("Indexes");
                foreach (Index ind in DAO.Indexes)
                {
                    ind.ExportXML(writer);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Fills the DAO from the ggs:Query node. It does not save; Update must be called
        /// afterwards.
        /// </summary>
        public void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            TemplateXmlNode xmlNode = node.SelectSingleNode("ggs:Query");

            DAO.Name = xmlNode.ReadValue<string>("Name");
            DAO.ScopeID = xmlNode.ReadValue<string>("ScopeID");
            DAO.IsInternal = Convert.ToBoolean(xmlNode.ReadValue<string>("IsInternal"));
            DAO.Type = xmlNode.ReadValue<string>("Type");
            string sql_mysql = xmlNode.ReadValue<string>("QueryText");
            string sql_mssql = xmlNode.ReadValue<string>("QueryTextAlt1");

            // For a provider query that already has a stored ID, the SQL text from the template is
            // replaced by the provider's importing query when a provider row is linked to this
            // query.
            if (this.DAO.Type == typeof(ProviderQuery).FullName && this.ID > 0)
            {
                object temp = DAO.ExecuteScalar("SELECT report_data_provider_id FROM reportv3_data_provider WHERE report_query_id = " + this.ID);
                int i = 0;
                // i is assigned inside the condition. A DBNull result, or a missing row
                // (Convert.ToInt32 of null gives 0), leaves the template text in place.
                if ((!(temp is DBNull)) && (i = Convert.ToInt32(temp)) > 0)
                {
                    ReportDataProvider provider = new ReportDataProviderReader().GetByID(i);
                    ProviderQuery query = provider.GetProviderQueryForImporting();
                    if (query != null)
                    {
                        sql_mysql = query.QueryText.MySQL;
                        sql_mssql = query.QueryText.TSQL;
                    }
                }
            }

            DAO.QueryText = new Query.QueryTexts(sql_mysql, sql_mssql);

            TemplateXmlNode node_parameters = xmlNode.SelectSingleNode("ggs:Parameters");
            List<ReportSqlParameter> sql_parameters = new List<ReportSqlParameter>();
            foreach (TemplateXmlNode param in node_parameters.SelectNodes("ggs:Parameter"))
            {

                Dictionary<string, object> param_props = new Dictionary<string, object>();
                foreach (TemplateXmlNode pnode in param.SelectNodes("*"))
                {
                    param_props.Add(pnode.Node.Name, pnode.ReadValue<string>());
                }


                // When the type cannot be resolved, null is still added, so the list keeps one
                // entry per Parameter element in the same order.
                ReportSqlParameter parameter = null;
                if (m_isParameterType(param_props))
                {
                    parameter = TypeManager.Load(new LoadableType(param_props, 0)) as ReportSqlParameter;
                }

                sql_parameters.Add(parameter);
            }

            DAO.Parameters = sql_parameters;
            // Indexes are cleared for every type, so a non-speed query ends up with none.
            DAO.ClearIndexes();

            Type type = Type.GetType(DAO.Type);
            if (type != null && typeof(SpeedQuery).IsAssignableFrom(type))
            {
                TemplateXmlNode indexes = xmlNode.SelectSingleNode("ggs:Indexes");
                // The Indexes element is optional; a null Node means it was absent.
                if (indexes.Node != null)
                {
                    foreach (TemplateXmlNode index in indexes.SelectNodes("*"))
                    {
                        Index ind = Index.ImportXML(index);
                        if (ind != null)
                        {
                            DAO.AddIndex(ind); 
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only user queries and local system queries report a parent, the report definition ID
        /// from the DAO. Every other type gives 0.
        /// </summary>
        protected override int ParentObjectID
        {
            get { 
                int id = 0;
                if(this.DAO.Type == typeof(UserQuery).FullName || this.DAO.Type == typeof(LocalSystemQuery).FullName)
                {
                    id = DAO.GetDefinitionID();
                }

                return id;
            }
        }

        /// <summary>
        /// Matches ParentObjectID: the report definition writer type for user and local system
        /// queries, null otherwise.
        /// </summary>
        protected override string ParentObjectType
        {
            get
            {
                string type = null;
                if (this.DAO.Type == typeof(UserQuery).FullName || this.DAO.Type == typeof(LocalSystemQuery).FullName)
                {
                    type = typeof(ReportDefinitionWriter).FullName;
                }
                return type;
            }
        }

        /// <summary>
        /// The comparison is on the exact type name, so only SystemQuery itself is non-original;
        /// subclasses of SystemQuery compare unequal.
        /// </summary>
        protected override bool Original
        {
            get
            {
                bool isoriginal = true; 

                if (this.DAO.Type == typeof(SystemQuery).FullName)
                {
                    isoriginal = false; 
                }

                return isoriginal;
            }
        }
        /// <summary>
        /// The cast works because both constructors install a QueryWriterDAOSQL.
        /// </summary>
        WelmeRel.Reporting.v3.DAO.QueryWriterDAOSQL DAO
        {
            get { return (WelmeRel.Reporting.v3.DAO.QueryWriterDAOSQL)DaoBaseObject; }
        }
    }
}
