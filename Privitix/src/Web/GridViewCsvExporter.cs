/*
 * Writes the visible columns of a GridView as CSV, either to a stream or as a file download on an
 * HTTP response. Per-column delegates, registered by zero-based index, can replace a cell's own
 * Text for the header row or for data rows. Cells without a delegate use their Text. Every value
 * then goes through m_escapeCellText, which reduces HTML to plain text and quotes it for CSV.
 * Getters must be registered before Export is called to take effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;

namespace Privitix.Web
{
    public class GridViewCsvExporter
    {
        /// <summary>
        /// Header getters keyed by column index, consulted only for visible cells of the header
        /// row.
        /// </summary>
        private Dictionary<int, GetCellTextHandler> m_dicHeaderTextGetters = new Dictionary<int, GetCellTextHandler>();

        private Dictionary<int, GetCellTextHandler> m_dicItemTextGetters = new Dictionary<int, GetCellTextHandler>();

        #region Public Methods

        /// <summary>
        /// Dictionary.Add throws if this index already has a getter, so each column takes at most
        /// one header getter per exporter.
        /// </summary>
        public void SetHeaderTextGetter(int iColumnIndex, GetCellTextHandler getter)
        {
            this.m_dicHeaderTextGetters.Add(iColumnIndex, getter);
        }

        /// <summary>
        /// Same rule as for headers: a second getter for the same column index throws.
        /// </summary>
        public void SetItemTextGetter(int iColumnIndex, GetCellTextHandler getter)
        {
            this.m_dicItemTextGetters.Add(iColumnIndex, getter);
        }

        /// <summary>
        /// Clears anything already buffered and sends the CSV as an attachment named strFilename
        /// plus ".csv". It then ends the response, which in ASP.NET stops the rest of the request's
        /// processing.
        /// </summary>
        public void Export(GridView gv, string strFilename, HttpResponse response)
        {
            response.Clear();
            response.ContentType = "text/csv";
            response.AppendHeader("Content-Disposition", String.Format("attachment; filename={0}.csv", strFilename));

            this.Export(gv, response.OutputStream);

            response.End();
        }

        public void Export(GridView gv, Stream stream)
        {
            // Disposing the writer at the end of the using also closes the stream passed in,
            // including the response's output stream.
            using (TextWriter writer = new StreamWriter(stream, Encoding.UTF8))
            {
                // --------------------------------------
                // write header
                // --------------------------------------
                if (gv.HeaderRow != null)
                {
                    // Decides whether a comma is needed. It only flips once a cell is actually
                    // written, so hidden leading columns leave no leading comma.
                    bool bFirstHeaderCell = true;
                    // Cells beyond gv.Columns.Count have no column to ask for visibility, so they
                    // are always exported.
                    for (int i = 0; i < gv.HeaderRow.Cells.Count; i++)
                    {
                        // export only visible cell
                        if (i >= gv.Columns.Count || gv.Columns[i].Visible)
                        {
                            TableCell headerCell = gv.HeaderRow.Cells[i];
                            GetCellTextHandler cellTextGetter;
                            // A registered getter replaces the cell's Text, but its result is
                            // still escaped.
                            if (this.m_dicHeaderTextGetters.TryGetValue(i, out cellTextGetter))
                            {
                                string strContent = bFirstHeaderCell ? this.m_escapeCellText(cellTextGetter(headerCell)) : "," + this.m_escapeCellText(cellTextGetter(headerCell));
                                writer.Write(strContent);
                            }
                            else
                            {
                                string strContent = bFirstHeaderCell ? this.m_escapeCellText(headerCell.Text) : "," + this.m_escapeCellText(headerCell.Text);
                                writer.Write(strContent);
                            }

                            // finally, header cell no longer the first
                            bFirstHeaderCell = false;
                        }
                    }

                    // new row if any item(s) exists
                    if (gv.Rows.Count > 0)
                    {
                        // The break is written only when data rows follow, so a header-only export
                        // has no trailing newline.
                        writer.WriteLine();
                    }
                }

                // --------------------------------------
                // write item
                // --------------------------------------
                for (int ii = 0; ii < gv.Rows.Count; ii++)
                {
                    GridViewRow gvr = gv.Rows[ii];

                    // Same comma rule as the header row, reset for each row.
                    bool bFirstItemCell = true;
                    for (int j = 0; j < gvr.Cells.Count; j++)
                    {
                        // export only visible cell
                        if (j >= gv.Columns.Count || gv.Columns[j].Visible)
                        {
                            TableCell itemCell = gvr.Cells[j];

                            GetCellTextHandler cellTextGetter;
                            if (this.m_dicItemTextGetters.TryGetValue(j, out cellTextGetter))
                            {
                                string strContent = bFirstItemCell ? this.m_escapeCellText(cellTextGetter(itemCell)) : "," + this.m_escapeCellText(cellTextGetter(itemCell));
                                writer.Write(strContent);
                            }
                            else
                            {
                                string strContent = bFirstItemCell ? this.m_escapeCellText(itemCell.Text) : "," + this.m_escapeCellText(itemCell.Text);
                                writer.Write(strContent);
                            }

                            // finally, item cell no longer the first
                            bFirstItemCell = false;
                        }
                    }

                    // new line if not last item's row
                    if (ii != gv.Rows.Count - 1)
                    {
                        // Rows are separated, not terminated. Example: header X,Y with rows a,b
                        // and c,d gives three lines and no break after c,d.
                        writer.WriteLine();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Turns br tags into newlines, strips other tags, decodes HTML entities, doubles quotes,
        /// then wraps in quotes if needed; null or empty input is returned unchanged.
        /// </summary>
        private string m_escapeCellText(string strContent)
        {
            if (!string.IsNullOrEmpty(strContent))
            {
                // Only the exact forms <br/> and <br> become newlines. A form such as <br /> is
                // simply removed as a tag by the regex below.
                strContent = strContent.Replace("<br/>", "\n");
                strContent = strContent.Replace("<br>", "\n");
                strContent = Regex.Replace(strContent, "<[^>]*>", string.Empty);
                // Decoded after the tags are stripped, so encoded brackets stay as text. The grid
                // writes "&nbsp;" for an empty cell.
                strContent = strContent == "&nbsp;" ? string.Empty : HttpUtility.HtmlDecode(strContent);
                strContent = strContent.Replace("\"", "\"\"");

                // add quote is text contain \n, comma, double quote
                if (strContent.IndexOf("\n") > -1 || strContent.IndexOf(",") > -1 || strContent.IndexOf("\"\"") > -1)
                {
                    // A doubled quote can only come from the replace above, so this catches any
                    // original quote. Example: a,"b" becomes a,""b"" and then "a,""b""".
                    strContent = "\"" + strContent + "\"";
                }
            }

            return strContent;
        }
    }
}
