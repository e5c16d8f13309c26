/*
 * Describes a report table as a list of column definitions plus a collection of regions, along
 * with a page definition and a default-styles flag. Tables are built either from a query's result
 * schema or as an empty three-column layout. CreateFromQuery and SetupDefultRegions both use
 * m_CreateRegionDefinition, which turns each column into one header cell, one item cell and one
 * footer cell of a single region. Regions and PageDefinition are created on first read when unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Privitix.Serialization;
using WelmeRel.Reporting.v3.StyleClasses;
namespace WelmeRel.Reporting.v3
{
    [XmlRoot(Namespace = "http://welmerel.com/xml/")]
    [Serialize]
    public class TableDefinition
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Columns is set.
        /// </summary>
        private List<ColumnDefinition> columns;
        private RegionCollection regions;
        private bool m_UseDefultStyles;
        private PageDefinition m_pagesize;

        /// <summary>
        /// Creates an instance of <see cref="TableDefinition"/>.
        /// </summary>
        public TableDefinition()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="TableDefinition"/>.
        /// </summary>
        /// <param name="columns">The column description</param>
        /// <param name="regions">The table regions</param>
        public TableDefinition(IEnumerable<ColumnDefinition> columns, RegionCollection regions)
        {
            // Both arguments are required; if either is null, nothing is assigned.
            if (columns == null)
                throw new ArgumentNullException("columns", "columns is null.");

            if (regions == null)
                throw new ArgumentNullException("regions", "regions is null.");

            // The sequence is copied into a new list, so later changes to the caller's collection
            // do not reach the table; regions is kept by reference.
            this.columns = new List<ColumnDefinition>(columns);
            this.regions = regions;
        }

        /// <summary>
        /// Get or set PageSize information
        /// </summary>
        [XmlElement("pageDefinition")]
        [Serialize]
        public PageDefinition PageDefinition
        {
            get
            {
                // A missing page definition is created on first read and kept, so settings made on
                // it are retained.
                if (m_pagesize == null)
                    m_pagesize = new PageDefinition();
                return m_pagesize;
            }
            set
            {
                m_pagesize = value;
            }
        }

        [XmlAttribute("defaultStyles")]
        [Serialize]
        public bool DefaultStyles
        {
            get { return m_UseDefultStyles; }
            set { m_UseDefultStyles = value; }
        }

        /// <summary>
        /// Gets or sets the column definitions.
        /// </summary>
        public List<ColumnDefinition> Columns
        {
            get
            {
                return columns;
            }
            set
            {
                // Null is rejected here, yet Columns can still return null for a table whose list
                // was never set, such as one from CreateEmpty.
                if (value == null)
                    throw new ArgumentNullException("value", "value is null.");

                columns = value;
            }
        }

        /// <summary>
        /// Gets or sets the regions declared for this table
        /// </summary>
        [XmlArray("Regions")]
        [XmlArrayItem(ElementName = "Region", Type = typeof(RegionDefinition))]
        [Serialize(ArrayItemType = typeof(RegionDefinition))]
        public RegionCollection Regions
        {
            get
            {
                // Created on first read, so Regions never returns null and adding to it works on a
                // fresh table; setting null makes the next read start a new empty collection.
                if (regions == null)
                {
                    regions = new RegionCollection();
                }

                return regions;
            }
            set
            {
                regions = value;
            }
        }

        /// <summary>
        /// Creates a new table from given query.
        /// </summary>
        /// <returns>The created table.</returns>
        public static TableDefinition CreateFromQuery(Query query)
        {
            if (query == null)
                throw new ArgumentNullException("query", "query is null.");

            List<ColumnDefinition> columns = new List<ColumnDefinition>();

            // Runs the query's schema step and makes one column definition per result column; a
            // column named Speed gives a definition built from "[Speed]" and "Speed".
            foreach (DbColumn schema in query.ExecuteSchema())
            {
                columns.Add(new ColumnDefinition(string.Format("[{0}]", schema.ColumnName), schema.ColumnName));
            }

            // Unlike SetupDefultRegions, this leaves DefaultStyles false.
            return new TableDefinition(columns, m_CreateRegionDefinition(columns));
        }

        /// <summary>
        /// Setup's default regional headers that uses columns in table as headers.
        /// </summary>
        public void SetupDefultRegions()
        {
            // Requires Columns to be set, since a null list makes the builder's loop throw; any
            // existing regions are replaced by the single generated one.
            Regions = m_CreateRegionDefinition(Columns);
            DefaultStyles = true;
        }

        /// <summary>
        /// Builds one region named with an empty string. Each column adds a bold header cell with
        /// its Title, an item cell with its Expression and Unit, and an empty footer cell. Three
        /// columns give three cells per row, and no columns give three empty rows.
        /// </summary>
        static RegionCollection m_CreateRegionDefinition(List<ColumnDefinition> dataFieldDefinitions)
        {
            RegionCollection regions = new RegionCollection();

            RegionDefinition defaultRegion = new RegionDefinition("");
            // The rows must exist before the loop indexes Rows[0].
            defaultRegion.Header.Rows.Add(new RegionRow());
            defaultRegion.Item.Rows.Add(new RegionRow());
            defaultRegion.Footer.Rows.Add(new RegionRow());

            foreach (ColumnDefinition definition in dataFieldDefinitions)
            {
                RegionColumn headerColumn = new RegionColumn(definition.Title,
                    null,
                    null,
                    new Layout("font-weight:bold"), Layout.Empty);

                RegionColumn itemColumn = new RegionColumn(definition.Expression,
                    null, definition.Unit, Layout.Empty,
                    Layout.Empty);

                defaultRegion.Header.Rows[0].Columns.Add(headerColumn);
                defaultRegion.Item.Rows[0].Columns.Add(itemColumn);
                defaultRegion.Footer.Rows[0].Columns.Add(new RegionColumn());
            }

            regions.Add(defaultRegion);

            return regions;
        }

        /// <summary>
        /// Manual placement of table columns and regions.
        /// </summary>
        /// <remarks>An empty configurated 3x1 table</remarks>
        public static TableDefinition CreateEmpty()
        {
            // Uses the parameterless region constructor and fills each of the three rows with
            // three empty cells; Columns stays unset and DefaultStyles stays false.
            RegionDefinition region = new RegionDefinition();
            region.Header.Rows.Add(new RegionRow());
            region.Header.Rows[0].Columns.Add(new RegionColumn());
            region.Header.Rows[0].Columns.Add(new RegionColumn());
            region.Header.Rows[0].Columns.Add(new RegionColumn());
            region.Item.Rows.Add(new RegionRow());
            region.Item.Rows[0].Columns.Add(new RegionColumn());
            region.Item.Rows[0].Columns.Add(new RegionColumn());
            region.Item.Rows[0].Columns.Add(new RegionColumn());
            region.Footer.Rows.Add(new RegionRow());
            region.Footer.Rows[0].Columns.Add(new RegionColumn());
            region.Footer.Rows[0].Columns.Add(new RegionColumn());
            region.Footer.Rows[0].Columns.Add(new RegionColumn());
            TableDefinition tableDefinition = new TableDefinition();
            tableDefinition.Regions.Add(region);
            return tableDefinition;
        }
    }
}
