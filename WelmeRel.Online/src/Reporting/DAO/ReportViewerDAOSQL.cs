/*
 * Reads and writes one row of the report_viewer table, exposing its name, description and viewer
 * type. The row is loaded either by its ID or by the .NET type it is joined to through
 * loadable_type.
 */
using System;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Reporting.DAO
{
    /// <summary>
    /// Summary description for ReportViewerDAOSQL.
    /// </summary>
    public abstract class ReportViewerDAOSQL : TypeInstanceDAOSQL
    {
        static readonly string TABLE_REPORT_VIEWER = "report_viewer";

        public ReportViewerDAOSQL() : base()
        {
            this.AddTable(TABLE_REPORT_VIEWER);

            // A negative seed and step give rows added locally the keys -1, -2, -3 and so on,
            // counting down.
            this.DataSet.Tables[TABLE_REPORT_VIEWER].Columns["report_viewer_id"].AutoIncrement = true;
            this.DataSet.Tables[TABLE_REPORT_VIEWER].Columns["report_viewer_id"].AutoIncrementSeed = -1;
            this.DataSet.Tables[TABLE_REPORT_VIEWER].Columns["report_viewer_id"].AutoIncrementStep = -1;
        }

        public string Name
        {
            get { return GetString(TABLE_REPORT_VIEWER, "name"); }
            set { SetString(TABLE_REPORT_VIEWER, "name", value); }
        }

        public string Description
        {
            get { return GetString(TABLE_REPORT_VIEWER, "description"); }
            set { SetString(TABLE_REPORT_VIEWER, "description", value); }
        }

        public ViewerType Type
        {
            get 
            {
                ViewerType? type = null;
                string strReportType = GetString(TABLE_REPORT_VIEWER, "report_viewer_type");
                // Only the stored text Html is recognized; any other text, null included, leaves
                // type empty and the next line throws NotSupportedException.
                if (strReportType == ViewerType.Html.ToString()) type = ViewerType.Html;

                if (false == type.HasValue) throw new NotSupportedException(string.Format("ReportViewer type {0} is not supported.", strReportType));

                return type.Value;
            }
            set 
            {
                // Writes the enum name, e.g. ViewerType.Html becomes Html, which is the same form
                // the getter compares against.
                string strValue = value.ToString();
                SetString(TABLE_REPORT_VIEWER, "report_viewer_type", strValue);
            }
        }

        public override void LoadByID(int iID)
        {
            // Fills the report_viewer table with the matching row; the integer ID goes straight
            // into the query text.
            this.Fill("SELECT * FROM " + TABLE_REPORT_VIEWER + " WHERE report_viewer_id = " + iID, TABLE_REPORT_VIEWER);
        }

        public virtual void LoadByType(Type type)
        {
            LoadableType loadableType = new LoadableType(type);
            // Matches the viewer by assembly and type name in loadable_type; both names pass
            // through DAOBase.EscapeString before they are quoted into the query.
            string strSQL = "SELECT rv.* FROM " + TABLE_REPORT_VIEWER + " rv JOIN loadable_type lt ON rv.type_id = lt.type_id WHERE lt.assembly_name = '" + DAOBase.EscapeString(loadableType.AssemblyName) + "' AND type_name = '" + DAOBase.EscapeString(loadableType.TypeName) + "'";
            this.Fill(strSQL, TABLE_REPORT_VIEWER);
        }
    }    
} // End of namespace
