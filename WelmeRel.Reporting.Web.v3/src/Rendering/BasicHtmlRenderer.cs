using System;
using System.IO;
using System.Text;
using System.Web;
using Privitix.Reflection;
using WelmeRel.Reporting.v3;
using WelmeRel.Reporting.v3.Output;
using WelmeRel.Reporting.v3.Rendering;
using WelmeRel.Reporting.v3.StyleClasses;

namespace WelmeRel.Reporting.Web.v3.Rendering
{
    /// <summary>
    /// Renders a report as an HTML fragment for the rendering page: one table per output table,
    /// header rows in th cells, each cell styled by its template column (alternate item rows by the
    /// column's alternate layout). Installed as a renderer by the service's scan (the service renders the
    /// rendering page's reports); the pages fall back to it when no installed renderer is chosen.
    /// </summary>
    [Loadable(Installable = true, Description = "Process a report to HTML")]
    public class BasicHtmlRenderer : ReportRenderer
    {
        public override string Name
        {
            get { return "HTML"; }
        }

        public override string ShortName
        {
            get { return "html"; }
        }

        public override OutputInfo OutputInfo
        {
            get { return new OutputInfo("text/html", "html"); }
        }

        /// <summary>
        /// The HTML is shown in the page, not handed out as a file.
        /// </summary>
        public override bool HasResult
        {
            get { return false; }
        }

        public override bool HasContent
        {
            get { return true; }
        }

        protected override void DoRender(ReportGenerationContext ctx, Stream outStream, Report report)
        {
            // Plain text cells are encoded; cells whose column holds markup are written as they are.
            ctx.OnSetCellContent = delegate(RegionColumn column, string strContent)
            {
                return column.EscapeContent ? HttpUtility.HtmlEncode(strContent) : strContent;
            };

            ReportOutput output = report.GenerateReport(ctx);

            // The stream stays open: the page reads the HTML back from it.
            using (StreamWriter writer = new StreamWriter(outStream, new UTF8Encoding(false), 4096, true))
            {
                foreach (Table table in output.Tables)
                {
                    writer.Write("<table class=\"report\">");
                    foreach (Row row in table.Rows)
                    {
                        writer.Write("<tr class=\"{0}\"{1}>", row.Kind, m_StyleAttribute(row.MetaRow != null ? row.MetaRow.Layout : null));
                        string strTag = row.Kind == Row.KIND_HEADER ? "th" : "td";
                        foreach (Cell cell in row.Cells)
                        {
                            RegionColumn column = cell.MetaColumn;
                            Layout layout = null;
                            string strColspan = "1";
                            if (column != null)
                            {
                                layout = (row.Kind == Row.KIND_ITEM && row.Index % 2 == 1 && column.AlternateLayout != null) ? column.AlternateLayout : column.Layout;
                                strColspan = column.Colspan;
                            }
                            writer.Write("<{0}{1}{2}>{3}</{0}>", strTag,
                                strColspan != "1" ? " colspan=\"" + HttpUtility.HtmlAttributeEncode(strColspan) + "\"" : string.Empty,
                                m_StyleAttribute(layout), cell.Content);
                        }
                        writer.Write("</tr>");
                    }
                    writer.Write("</table>");
                }
                writer.Flush();
            }
        }

        private static string m_StyleAttribute(Layout layout)
        {
            string strStyle = layout != null ? layout.Style : null;
            return string.IsNullOrEmpty(strStyle) ? string.Empty : " style=\"" + HttpUtility.HtmlAttributeEncode(strStyle) + "\"";
        }
    }
}
