/*
 * Wraps one row of the report definition table as an editable record on top of DAOItem. LoadByID
 * fills the row, and each property reads or writes one column through the base Get/Set helpers.
 * The table definition is kept as XML text: its getter builds a new object from that text on every
 * read, and its setter serializes an object back into the column.
 */
using System;
using System.Linq;
using System.Text;
using Privitix.DAO;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace WelmeRel.Reporting.v3.DAO
{
    class ReportDefinitionWriterDAO : DAOItem
    {
        private static readonly string TABLE = "reportv3_report_definition";

        public ReportDefinitionWriterDAO() : base(TABLE)
        {
        }

        /// <summary>
        /// Throws NotFoundException when no row has this id. Unlike the reader, it loads rows that
        /// are flagged deleted.
        /// </summary>
        public override void LoadByID(int iID)
        {
            Fill(string.Format("SELECT * FROM {0} WHERE report_definition_id = {1}", TABLE, iID), TABLE);
            if (IsBaseEmpty)
            {
                throw new NotFoundException(string.Format("ReportDefinition ID = {0} does not exist", iID));
            }
        }

        public string Name
        {
            get
            {
                return GetString("name");
            }
            set
            {
                SetString("name", value);
            }
        }

        public string ScopeID
        {
            get
            {
                return GetString("scope");
            }
            set
            {
                SetString("scope", value);
            }
        }

        public string Description
        {
            get
            {
                return GetString("description");
            }
            set
            {
                SetString("description", value);
            }
        }

        /// <summary>
        /// A NULL column reads as Guid.Empty. Setting Guid.Empty stores its string form, not NULL,
        /// so later reads parse it back to Guid.Empty.
        /// </summary>
        public Guid AppTemplate
        {
            get
            {
                return GetString("app_template") != null ? new Guid(GetString("app_template")) : Guid.Empty;
            }
            set
            {
                SetString("app_template", value.ToString());
            }
        }


        public int QueryID
        {
            get
            {
                return GetInteger("query_id");
            }
            set
            {
                SetInteger("query_id", value);
            }
        }

        public string State
        {
            get
            {
                return GetString("state");
            }
            set
            {
                SetString("state", value);
            }
        }

        /// <summary>
        /// The reader treats a NULL or 0 value in this column as not deleted.
        /// </summary>
        public bool Deleted
        {
            get
            {
                return GetBool("deleted");
            }
            set
            {
                SetBool("deleted", value);
            }
        }

        /// <summary>
        /// Note: the get method deserializes the report definition from the RDB, modifying the definition does not
        ///       have any effect on the database -- the new table definition must be saved to the database using
        ///       a set call for the changes to have any effect.
        /// </summary>
        public TableDefinition TableDefinition
        {
            // Reading Columns.Count here requires Columns to be non-null after deserialization;
            // default regions are built only when there is at least one column and no region.
            get
            {
                XmlSerializer xs = new XmlSerializer(typeof(TableDefinition));
                string data = GetString("table_definition");
                using (Stream stream = new MemoryStream(Encoding.UTF8.GetBytes(data)))
                {
                    TableDefinition td = (TableDefinition)xs.Deserialize(stream);
                    if (td.Columns.Count > 0 && td.Regions.Count == 0)
                    { // must be a old report definition, need to transform the column and grouping data to a regions
                        td.SetupDefultRegions();
                    }
                    return td;
                }
            }
            set
            {
                // Serializes the object to XML in an in-memory stream as UTF-8 without a
                // byte-order mark. The bytes are then decoded back into text for the
                // table_definition column.
                XmlSerializer xs = new XmlSerializer(typeof(TableDefinition));
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = new UTF8Encoding(false); // Don't output BOM

                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        xs.Serialize(writer, value);
                        SetString("table_definition", Encoding.UTF8.GetString(stream.ToArray()));
                    }
                }
            }
        }
    }
}
