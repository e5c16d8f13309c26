using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Privitix.Configuration;
using System.Data.Common;
using System.Xml.Serialization;
using System.IO;

namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Data access for one stored report: a row in the report table plus its parameter rows, linked
    /// by report_id. Parameters are XML-serialized with their runtime type and assembly name so
    /// they can be rebuilt on load.
    /// </summary>
    public abstract class StoredReportDAOSQL : Privitix.DAO.DAOItem
    {
        private static readonly string PARENT_TABLE_NAME = "report";
        private static readonly string CHILD_PARAMETER_TABLE_NAME = "report_parameter";

        /// <summary>
        /// Represent the current load state of <see cref="Parameters"/>
        /// </summary>
        private Boolean m_bIsParametersLoaded = false;
        private Dictionary<string, ReportParameter> m_Parameters = new Dictionary<string, ReportParameter>();
        private Dictionary<string, Type> m_ListParameterTypes = new Dictionary<string, Type>();

        #region Constructor
        public StoredReportDAOSQL()
            : base(PARENT_TABLE_NAME)
        {
            this.AddTable(CHILD_PARAMETER_TABLE_NAME);
            // The relation ties each parameter row to its parent report, so parameter rows must
            // carry a report_id that exists in the report table.
            this.DataSet.Relations.Add("report_report__parameters",
                this.DataSet.Tables[PARENT_TABLE_NAME].Columns["report_id"],
                this.DataSet.Tables[CHILD_PARAMETER_TABLE_NAME].Columns["report_id"]);
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Loads a dao object from backend.
        /// </summary>
        /// <param name="iID">The dao object id.</param>
        public override void LoadByID(int iID)
        {
            string strSQL = string.Format("SELECT * FROM {0} WHERE report_id = {1}", PARENT_TABLE_NAME, iID);
            Fill(strSQL, PARENT_TABLE_NAME);
        }
        /// <summary>
        /// Gets or sets report name.
        /// </summary>
        public String Name
        {
            get
            {
                return GetString(PARENT_TABLE_NAME, "report_name");
            }
            set
            {
                SetString(PARENT_TABLE_NAME, "report_name", value);
            }
        }
        /// <summary>
        /// Gets or sets report description.
        /// </summary>
        public String Description
        {
            get
            {
                return GetString(PARENT_TABLE_NAME, "report_description");
            }
            set
            {
                SetString(PARENT_TABLE_NAME, "report_description", value);
            }
        }
        /// <summary>
        /// Gets or sets report viewer id.
        /// </summary>
        public int IStoreableReportID
        {
            get
            {
                return GetInteger(PARENT_TABLE_NAME, "report_viewer_id");
            }
            set
            {
                SetInteger(PARENT_TABLE_NAME, "report_viewer_id", value);
            }
        }
        /// <summary>
        /// Gets or sets application id.
        /// </summary>
        public int ApplicationID
        {
            get
            {
                return GetInteger(PARENT_TABLE_NAME, "application_id");
            }
            set
            {
                SetInteger(PARENT_TABLE_NAME, "application_id", value);
            }
        }
        /// <summary>
        /// Gets or sets the parameters for this report.
        /// </summary>
        /// <remarks><code>required</code> parameters because of <returns>ReportParameters</returns> can not be <code>null</code>.</remarks>
        public Dictionary<string, ReportParameter> Parameters
        {
            get
            {
                // Parameters load lazily, at most once per load cycle; a new report has no stored
                // rows, so nothing is fetched and the dictionary starts empty.
                if (!m_bIsParametersLoaded && !this.IsBaseNew)
                {
                    string strSQL = string.Format("SELECT * FROM {0} WHERE report_id = {1}", CHILD_PARAMETER_TABLE_NAME, ID);
                    Fill(strSQL, CHILD_PARAMETER_TABLE_NAME);
                    m_Parameters = new Dictionary<string, ReportParameter>();

                    ReportParameter param;
                    String strParamTypeName;
                    Type classType;
                    System.Reflection.AssemblyName assemblyName;
                    System.Reflection.Assembly assembly;

                    foreach (DataRow dr in DataSet.Tables[CHILD_PARAMETER_TABLE_NAME].Rows)
                    {
                        param = null;
                        strParamTypeName = GetString("parameter_type_name", dr);
                        classType = null;

                        // Resolved types are cached by type name, so each assembly is loaded and
                        // searched only once per instance.
                        if (!m_ListParameterTypes.TryGetValue(strParamTypeName, out classType))
                        {
                            assemblyName = new System.Reflection.AssemblyName(GetString("parameter_assembly_name", dr));
                            assembly = System.Reflection.Assembly.Load(assemblyName);
                            // Assembly.GetType returns null when the name is not found in that
                            // assembly, and the XmlSerializer built from it then fails.
                            classType = assembly.GetType(strParamTypeName);

                            m_ListParameterTypes[strParamTypeName] = classType;
                        }

                        XmlSerializer xmlSerializer = new XmlSerializer(classType);
                        using (StringReader stringReader = new StringReader(GetString("parameter_data", dr)))
                        {
                            param = (ReportParameter)xmlSerializer.Deserialize(stringReader);
                        }

                        // Dictionary.Add throws if two stored rows share a parameter_name.
                        m_Parameters.Add(GetString("parameter_name", dr), param);
                    }
                    m_bIsParametersLoaded = true;
                }
                return m_Parameters;
            }
            set
            {
                if (!m_bIsParametersLoaded && !this.IsBaseNew)
                {
                    Dictionary<string, ReportParameter> loaded = Parameters;
                }
                m_Parameters = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Updates the database with the state of this object.
        /// </summary>
        public override void Update()
        {
            if (this.IsBaseNew)
            {
                DataSet.Tables[PARENT_TABLE_NAME].Rows.Add(this.BaseDataRow);
            }

            // A deleted report skips parameter synchronisation and goes straight to the base
            // update.
            if (BaseDataRow.RowState == DataRowState.Deleted)
            {
                base.Update();
            }
            else
            {
                // The stored parameter rows must be present before the diff below, or old rows
                // could not be matched and removed.
                if (!m_bIsParametersLoaded)
                {
                    Dictionary<string, ReportParameter> loaded = Parameters;
                }

                String strName;
                Dictionary<string, ReportParameter> newParameters = new Dictionary<string, ReportParameter>(m_Parameters);

                //Remove old parameters
                foreach (DataRow dr in DataSet.Tables[CHILD_PARAMETER_TABLE_NAME].Rows)
                {
                    strName = GetString("parameter_name", dr);
                    if (!m_Parameters.ContainsKey(strName))
                        dr.Delete();
                    else
                        m_SetParameterRow(dr, strName, m_Parameters[strName]);

                    // The working copy keeps only names that had no stored row.
                    newParameters.Remove(strName);
                }

                //Insert new parameters
                DataRow drParam;
                foreach (KeyValuePair<string, ReportParameter> pair in newParameters)
                {
                    drParam = DataSet.Tables[CHILD_PARAMETER_TABLE_NAME].NewRow();
                    m_SetParameterRow(drParam, pair.Key, pair.Value);
                    DataSet.Tables[CHILD_PARAMETER_TABLE_NAME].Rows.Add(drParam);
                }
            }

            base.Update();
            // The cleared flag makes the next Parameters read fetch again into a fresh
            // dictionary.
            m_bIsParametersLoaded = false; //Load again next time we need it
        }

        /// <summary>
        /// Writes one parameter into a row: its XML form with no indentation, the full type name
        /// and the short assembly name needed to load it back.
        /// </summary>
        private void m_SetParameterRow(DataRow drParam, String strName, ReportParameter param)
        {
            StringBuilder sb = new StringBuilder();
            using (TextWriter stringWriter = new StringWriter(sb))
            {
                using (System.Xml.XmlTextWriter xmlWriter = new System.Xml.XmlTextWriter(stringWriter))
                {
                    xmlWriter.Indentation = 0;
                    XmlSerializer xmlSerializer = new XmlSerializer(param.GetType());
                    xmlSerializer.Serialize(xmlWriter, param);
                }
            }

            SetString(drParam, "parameter_name", strName);
            SetString(drParam, "parameter_type_name", param.GetType().FullName);
            SetString(drParam, "parameter_assembly_name", param.GetType().Assembly.GetName().Name);
            SetString(drParam, "parameter_data", sb.ToString());
            // report_id is taken from the parent, so a new report needs its ID before its
            // parameter rows are written.
            SetInteger(drParam, "report_id", ID);
        }
        #endregion

        /// <summary>
        /// Inserted rows from the parameter table are ignored here; only parent-row inserts reach
        /// the base handler.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            //Can't use sender to determine updating table
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
            }
        }
    }
    public class StoredReportDAOMSSQL : StoredReportDAOSQL
    {
    }
    public class StoredReportDAOMySQL : StoredReportDAOSQL
    {
    }
}
