/*
 * Keeps application definitions and their report-viewer links in two tables of a DAOList data set,
 * application_def and application_def_report_viewer. Load fills both tables from the database. Add
 * then upserts a definition row keyed by its name and adds one link row for each report viewer id
 * not already linked. Add finds existing rows through FindRow, so which rows it can match depends
 * on what Load has put into the tables first.
 */
using Privitix.DAO;
using System;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
    public abstract class ApplicationDefinitionWriterDAOSQL : DAOList
    {
        private const string TABLE_NAME = "application_def";
        private const string TABLE_REPORT_VIEWER = "application_def_report_viewer";

        /// <summary>
        /// The base gets application_def as its main table; the link table is registered as a
        /// second table so Load and Add can fill and search it.
        /// </summary>
        public ApplicationDefinitionWriterDAOSQL() : base(TABLE_NAME)
        {
            AddTable(TABLE_REPORT_VIEWER);
        }

        public virtual void Add(ApplicationDefinition appDef)
        {
            // Definitions are matched by name, not by type id, so a second definition with the
            // same name overwrites the first row's description and type id.
            System.Data.DataRow dataRow = this.FindRow(TABLE_NAME, (System.Data.DataRow dr) =>
            {
                return appDef.Name == this.GetString("application_def_name", dr);
            });

            if (dataRow == null)
            {
                dataRow = base.DataSet.Tables[TABLE_NAME].NewRow();
            }

            this.SetString(dataRow, "application_def_name", appDef.Name);
            this.SetString(dataRow, "application_def_description", appDef.Description);
            this.SetInteger(dataRow, "type_id", appDef.TypeId);

            // A row made by NewRow stays Detached until it is added, so only a new definition is
            // appended here; a found row is already in the table and is edited in place.
            if (dataRow.RowState == System.Data.DataRowState.Detached)
            {
                this.DataSet.Tables[TABLE_NAME].Rows.Add(dataRow);
            }

            // The report viewers added to the definition are linked to it by name; a pair already
            // stored is not added again.
            foreach (int iReportViewerID in appDef.ReportViewerIDs)
            {
                System.Data.DataRow drViewer = this.FindRow(TABLE_REPORT_VIEWER, (System.Data.DataRow dr) =>
                {
                    return appDef.Name == this.GetString("application_def_name", dr) && iReportViewerID == this.GetInteger("report_viewer_id", dr);
                });

                // Existing links are never removed, so a viewer id dropped from the definition
                // keeps its stored link row.
                if (drViewer == null)
                {
                    drViewer = base.DataSet.Tables[TABLE_REPORT_VIEWER].NewRow();
                    this.SetString(drViewer, "application_def_name", appDef.Name);
                    this.SetInteger(drViewer, "report_viewer_id", iReportViewerID);
                    this.DataSet.Tables[TABLE_REPORT_VIEWER].Rows.Add(drViewer);
                }
            }
        }

        public void Load()
        {
            Fill("SELECT * FROM application_def", TABLE_NAME);
            Fill("SELECT * FROM application_def_report_viewer", TABLE_REPORT_VIEWER);
        }

        protected override Type GetItemType()
        {
            return typeof(ApplicationDefinition);
        }

        protected override void OnRowInserted(RowUpdatedEventArgs e) {}
    }
}
