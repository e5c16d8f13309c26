/*
 * Turns a report into a PDF with MigraDocCore. DoRender generates the report output, sets the page
 * up from the first table's definition, builds a MigraDoc Document whose tables, rows and cells
 * follow the output rows, then renders the document and copies the bytes to the output stream.
 * Rows are told apart by Kind and by a Refenrce string of the form kind_level_row. Header rows of
 * regions with RepeatHeader are marked as heading rows and kept per level, so they can be cloned
 * into the new table that starts when a header follows a footer or item row. Column widths are
 * worked out by the first GetPdfTable call and reused for every later table, so
 * InitializeDefaultPage must run first.
 */
using System;
using System.Collections.Generic;
using System.IO;

using WelmeRel.Reporting.v3.StyleClasses;

using Privitix.Localization;
using Privitix.Reflection;

using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;

using MigraDocCore.Rendering;

using System.Text.RegularExpressions;

using Row = MigraDocCore.DocumentObjectModel.Tables.Row;
using Cell = MigraDocCore.DocumentObjectModel.Tables.Cell;
using Unit = MigraDocCore.DocumentObjectModel.Unit;

namespace WelmeRel.Reporting.v3.Rendering
{
	[Loadable(Installable = true, Description = "Process a report to PDF")]
	public class MigraDocRenderer : ReportRenderer
	{

		#region Private fields

		/// <summary>
		/// Filled by GenerateMigraDocDocument, which returns this same instance.
		/// </summary>
		private Document m_document = null;

		private const string DEFAULT_MARGIN = "5pt";

		/// <summary>
		/// Column widths in points; null until the first GetPdfTable call fills them.
		/// </summary>
		private double[] m_dColWidths;

		/// <summary>
		/// Points per percent of the usable width, set by InitializeDefaultPage; with a 595pt
		/// portrait page and 5pt margins it is (595-5-5)/100 = 5.85.
		/// </summary>
		private double m_dValueOfOnePercentWidth;

		/// <summary>
		/// Sum of the colspans in the first row of the first output table; 0 means not yet counted.
		/// </summary>
		private int m_iColCount;

		/// <summary>
		/// First output table, read only to count columns for auto sizing.
		/// </summary>
		private Output.Table m_Table;

		/// <summary>
		/// Definition of the first output table; its page definition and regions apply to all
		/// tables in the document.
		/// </summary>
		private TableDefinition m_tableDefinition;

		/// <summary>
		/// A dictionary of rendered Header rows (included rows from kind = h).
		/// This table is used for repeating the headers after page break.
		/// </summary>
		private Dictionary<int, List<Row>> m_RenderedHeaders;

		#endregion
		
		#region Public methods

		public override string Name
		{
			get { return "PDF"; }
		}

		public override string ShortName
		{
			get { return "PDF"; }
		}

		public override OutputInfo OutputInfo
		{			
			// A new instance on each call, giving the MIME type and file extension.
			get { return new OutputInfo("application/pdf", "pdf"); }
		}
		
		public override bool HasResult
		{
			get { return true; }
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Generates the report and writes it as a PDF document to the output stream.
		/// </summary>
		protected override void DoRender(ReportGenerationContext ctx, Stream outStream, Report report)
		{
			// Cell text without EscapeContent keeps its markup here; SetCellContent reads it per cell.
			WelmeRel.Reporting.v3.Output.ReportOutput report_output = report.GenerateReport(ctx);

			// Page setup and regions come from the first table only; an output with no tables
			// makes Tables[0] throw.
			m_document = new Document();
			m_Table = report_output.Tables[0];
			m_tableDefinition = report_output.Tables[0].TableDefinition;
			
			// Must run before GenerateMigraDocDocument, whose GetPdfTable needs the page setup and
			// m_dValueOfOnePercentWidth.
			InitializeDefaultPage();
			
			m_document = GenerateMigraDocDocument(report_output);

			WritePDFToOuStream(outStream);
		}
		
		protected Document GenerateMigraDocDocument(Output.ReportOutput reportOutput)
		{            
			// Used to spot a header row that follows a footer ("f") or item ("i") row.
			string prevKind = null;
			MigraDocCore.DocumentObjectModel.Tables.Table pdfTable = null;
			Cell pdfTableCell = null;
			
			Row prevRow = null, pdfTableRow = null;

			bool headerRendered = false;
			
			try
			{
				Section pdfSection = m_document.AddSection();
				
				foreach (Output.Table reportTable in reportOutput.Tables)
				{
					pdfTable = GetPdfTable(reportTable, pdfSection);

					foreach (WelmeRel.Reporting.v3.Output.Row reportRow in reportTable.Rows)
					{
						// Until a repeatable header row has been rendered, each such row starts
						// another table in the current section.
						if (RepeatHeader(reportRow) && !headerRendered)
						{
							pdfTable = GetPdfTable(reportTable, pdfSection);
						}

						// A header after a footer or item row starts a new group: an optional new
						// section, a new table if the current one has rows, then cloned headers of
						// the upper levels.
						if ((prevKind == "f" || prevKind == "i") && reportRow.Kind == "h")
						{
							/* create a new section on page break */
							if (HasPageBreak(reportRow))
							{
								// A MigraDoc section begins on a new page.
								pdfSection = m_document.AddSection();
							}

							/* create a new table on the new page */
							if (pdfTable.Rows.Count > 0) pdfTable = GetPdfTable(reportTable, pdfSection);

							/* Render the repeated headers of the levels above the current one */
							if (m_RenderedHeaders != null)
							{
								// Walks levels in the dictionary's enumeration order and stops at
								// the first level not below the current one; with levels 0 and 1
								// stored and current row h_1_0, the level 0 rows are cloned and
								// the loop breaks at level 1.
								foreach (KeyValuePair<int, List<Row>> RenderedHeader in m_RenderedHeaders)
								{
									int curLevel = int.Parse(reportRow.Refenrce.Split('_')[1]);
									if (curLevel <= RenderedHeader.Key)
									{
										break;
									}

									foreach (Row headerRow in RenderedHeader.Value)
									{
										// A clone is added, so the stored row stays as it was
										// rendered.
										pdfTable.Rows.Add(headerRow.Clone());
									}
								}
							}
						}						

						pdfTable.Format.KeepWithNext = true;
						pdfTableRow = pdfTable.AddRow();
						// The row's colors come from the layout of its first cell's column.
						Layout rowLayout = reportRow.Cells[0].MetaColumn.Layout;
						
						pdfTableRow.HeightRule = RowHeightRule.Auto;

						pdfTableRow.Format.Shading.Color = new Color(           // Row background color.
							rowLayout.BackgroundColor.R,
							rowLayout.BackgroundColor.G,
							rowLayout.BackgroundColor.B
							);

						int j = 0;
						
						// Each step advances j by the cell's colspan, so both the output cells and
						// the PDF cells are indexed by column position; a cell with colspan "3" at
						// j=0 moves j to 3.
						while (j < reportRow.Cells.Count)
						{
							pdfTableCell = pdfTableRow.Cells[j];
							
							// Left and right padding become indents only for header rows.
							SetStyle(reportRow.Cells[j].MetaColumn.Layout, pdfTableCell, reportRow.Kind == "h");

							if (j == 0)
							{
								pdfTableRow.Format.Shading.Color = pdfTableCell.Shading.Color;
							}

							SetCellContent(pdfTableCell, reportRow.Cells[j]);
							
							j += int.Parse(reportRow.Cells[j].MetaColumn.Colspan);
						}
						
						// MigraDoc repeats HeadingFormat rows at the top of each page the table
						// runs onto.
						if (RepeatHeader(reportRow))
						{
							headerRendered = true;
							pdfTableRow.HeadingFormat = true;

							AddHeaderRowsToDictionary(pdfTableRow, reportRow);
						}

						prevKind = reportRow.Kind;
						prevRow = pdfTableRow;
					}
				}                
			}
			catch (Exception e)
			{
				throw e;
			}
			
			return m_document;
		}

		private void InitializeDefaultPage()
		{
			// Width and Height are read as points.
			m_document.DefaultPageSetup.PageWidth = m_tableDefinition.PageDefinition.Width + "pt";
			m_document.DefaultPageSetup.PageHeight = m_tableDefinition.PageDefinition.Height + "pt";

			// Any format other than Portrait gives landscape.
			switch (m_tableDefinition.PageDefinition.PageFormat)
			{
				case Privitix.Localization.PageFormat.Portrait:
					m_document.DefaultPageSetup.Orientation = Orientation.Portrait;
					break;
				case Privitix.Localization.PageFormat.Landscape:
				default:
					m_document.DefaultPageSetup.Orientation = Orientation.Landscape;
					break;
			}

			// Any page size other than A4 gives Letter.
			m_document.DefaultPageSetup.PageFormat = m_tableDefinition.PageDefinition.PageSize == PageSize.A4 ? MigraDocCore.DocumentObjectModel.PageFormat.A4 : MigraDocCore.DocumentObjectModel.PageFormat.Letter;
			m_document.DefaultPageSetup.BottomMargin = DEFAULT_MARGIN;
			m_document.DefaultPageSetup.TopMargin = DEFAULT_MARGIN;
			m_document.DefaultPageSetup.RightMargin = DEFAULT_MARGIN;
			m_document.DefaultPageSetup.LeftMargin = DEFAULT_MARGIN;

			// In landscape the percent basis is the page height minus the top and bottom margins;
			// with Height 842 and 5pt margins that is (842-5-5)/100 = 8.32pt.
			if (m_document.DefaultPageSetup.Orientation == Orientation.Portrait)
			{
				m_dValueOfOnePercentWidth = (m_document.DefaultPageSetup.PageWidth.Point - m_document.DefaultPageSetup.LeftMargin.Point - m_document.DefaultPageSetup.RightMargin.Point) / 100;
			}
			else
			{
				m_dValueOfOnePercentWidth = (m_document.DefaultPageSetup.PageHeight.Point - m_document.DefaultPageSetup.TopMargin.Point - m_document.DefaultPageSetup.BottomMargin.Point) / 100;
			}
		}
		
		/// <summary>
		/// Uses the same page dimension as m_dValueOfOnePercentWidth: width less left and right
		/// margins in portrait, height less top and bottom in landscape.
		/// </summary>
		private double GetUsableWidth()
		{
			if (m_document.DefaultPageSetup.Orientation == Orientation.Portrait)
			{
				return m_document.DefaultPageSetup.PageWidth.Point - (double)m_document.DefaultPageSetup.LeftMargin - (double)m_document.DefaultPageSetup.RightMargin;
			}
			else
			{
				return m_document.DefaultPageSetup.PageHeight.Point - (double)m_document.DefaultPageSetup.TopMargin - (double)m_document.DefaultPageSetup.BottomMargin;
			}
		}
		
		private void AddHeaderRowsToDictionary(Row pdfTableRow, WelmeRel.Reporting.v3.Output.Row layoutRow)
		{
			m_RenderedHeaders = (m_RenderedHeaders == null) ? new Dictionary<int, List<Row>>() : m_RenderedHeaders;
			
			// Refenrce is split into kind, level and row; only "h" rows are stored.
			string[] parts = layoutRow.Refenrce.Split('_');			
			if (parts[0] == "h")
			{
				int iLevel = int.Parse(parts[1]);
				int iRow = int.Parse(parts[2]);
				
				if (!KeyExistsInDictionary(m_RenderedHeaders, iLevel))
				{
					m_RenderedHeaders.Add(iLevel, new List<Row>());
				}

				// A row number already present is replaced with the newest rendering, otherwise it
				// is inserted at that index; h_0_0 then h_0_1 gives [row0, row1].
				if (m_RenderedHeaders[iLevel].Count > iRow)
				{
					m_RenderedHeaders[iLevel][iRow] = pdfTableRow;
				}
				else
				{
					m_RenderedHeaders[iLevel].Insert(iRow, pdfTableRow);
				}
			}
		}

		/// <summary>
		/// Checks if a dictionary has the specified key.
		/// </summary>
		private bool KeyExistsInDictionary<K,T>(Dictionary<K,T> dictionary, K key)
		{
			// Linear scan comparing each key with Equals.
			foreach (K k in dictionary.Keys)
			{
				if (k.Equals(key)) return true;
			}
			return false;
		}
		
		private bool RepeatHeader(WelmeRel.Reporting.v3.Output.Row layoutRow)
		{
			string[] parts = layoutRow.Refenrce.Split('_');
			// Needs at least three parts; "h_2_0" reads region 2's RepeatHeader, so Regions is
			// indexed by level.
			if (parts != null && parts.Length > 2 && parts[0] == "h")
			{
				int level = int.Parse(parts[1]);
				return m_tableDefinition.Regions[level].RepeatHeader;
			}
			return false;
		}

		private bool HasPageBreak(WelmeRel.Reporting.v3.Output.Row layoutRow)
		{
			string[] parts = layoutRow.Refenrce.Split('_');
			if (parts != null && parts.Length > 2 && parts[0] == "h")
			{
				int level = int.Parse(parts[1]);
				// Only the first row (row index 0) of a header with PageBreak triggers a break.
				return m_tableDefinition.Regions[level].PageBreak && (int.Parse(parts[2]) == 0);
			}
			return false;
		}

		private void SetStyle(Layout layout, ParagraphFormat pdf_format, bool set_padding)
		{
			pdf_format.Font.Name = layout.Font.Family;
			// A size of 0 or less keeps the inherited font size.
			if (layout.Font.Size > 0) pdf_format.Font.Size = (Unit)layout.Font.Size;
			pdf_format.Font.Bold = layout.Font.Bold;
			pdf_format.Font.Italic = layout.Font.Italic;
			pdf_format.Shading.Color = new Color(layout.BackgroundColor.R, layout.BackgroundColor.G, layout.BackgroundColor.B);
			// Borders start in the background color; SetPDFCellBorders then replaces each side
			// that has a layout border.
			pdf_format.Borders.Color = new Color(layout.BackgroundColor.R, layout.BackgroundColor.G, layout.BackgroundColor.B);

			if (set_padding)
			{
				pdf_format.LeftIndent = (Unit)layout.Padding.Left;
				pdf_format.RightIndent = (Unit)layout.Padding.Right;
			}
			
			// Top and bottom padding are applied as border widths, so they show in the background
			// color unless a layout border overrides them.
			pdf_format.Borders.Top.Width = (Unit)layout.Padding.Top;
			pdf_format.Borders.Bottom.Width = (Unit)layout.Padding.Bottom;				
			pdf_format.Font.Color = new Color(layout.Color.R, layout.Color.G, layout.Color.B);

			// Any other alignment value leaves the paragraph alignment unchanged.
			switch (layout.TextAlign)
			{
				case Alignments.Left:
					pdf_format.Alignment = ParagraphAlignment.Left;
					break;
				case Alignments.Right:
					pdf_format.Alignment = ParagraphAlignment.Right;
					break;
				case Alignments.Center:
					pdf_format.Alignment = ParagraphAlignment.Center;
					break;
			}
			
			SetPDFCellBorders(pdf_format.Borders, layout.Borders);
		}
		
		private MigraDocCore.DocumentObjectModel.Tables.Table GetPdfTable(Output.Table table, Section pdf_section)
		{
			MigraDocCore.DocumentObjectModel.Tables.Table pdf_table = pdf_section.AddTable();
			
			/* if no columns have been defined than use an auto sized table */
			if (m_dColWidths == null)
			{
				if (m_tableDefinition.PageDefinition.ColumnWidths == null)
				{
					SetTableWithAutoSizedColumns(pdf_table);
				}
				else
				{
					List<int> emptyWidthColumns = new List<int>();
					int columnsCount = m_tableDefinition.PageDefinition.ColumnWidths.Length;
					double usedWidth = 0;
					double valueForEmptyColumns = 0;
					m_dColWidths = new double[columnsCount];
					
					for (int i = 0; i < columnsCount; i++)
					{
						// A width of 0 marks a column that shares the space left after the fixed
						// columns.
						if (m_tableDefinition.PageDefinition.ColumnWidths[i] == 0)
						{
							emptyWidthColumns.Add(i);
						}
						else
						{
							// Widths are percentages; 20 percent at 5.85pt per percent is 117pt.
							m_dColWidths[i] = m_tableDefinition.PageDefinition.ColumnWidths[i] *  m_dValueOfOnePercentWidth;
							usedWidth += m_dColWidths[i];
						}
					}

                    double myusablewidth = GetUsableWidth() - m_document.DefaultPageSetup.LeftMargin.Point;
                    // Example: widths [20, 0, 30, 0] on a 595pt portrait page give fixed 117 +
                    // 175.5 = 292.5, usable 585, so each empty column gets (585-5-5-292.5)/2 =
                    // 141.25pt. With no zero widths the division by zero gives an unused infinity
                    // or NaN.
                    valueForEmptyColumns = (myusablewidth - m_document.DefaultPageSetup.RightMargin.Point - usedWidth) / emptyWidthColumns.Count;

					foreach (int i in emptyWidthColumns)
					{
						m_dColWidths[i] = valueForEmptyColumns;
					}
				}
			}

			Column pdf_col = null;
			// Starts at the table's current column count, so an auto-sized table, which already
			// has its columns, gets none added twice.
			for (int i = pdf_table.Columns.Count; i < m_dColWidths.Length; i++)
			{
                pdf_col = pdf_table.AddColumn();
                pdf_col.Width = m_dColWidths[i] + "pt";
			}
			
			// Cell spacing comes from the indents and border widths set in SetStyle rather than
			// from table padding.
			pdf_table.LeftPadding = pdf_table.RightPadding = pdf_table.TopPadding = pdf_table.BottomPadding = 0;
			
			return pdf_table;
		}

		private void SetTableWithAutoSizedColumns(MigraDocCore.DocumentObjectModel.Tables.Table tbl)
		{
			// The count is computed once and reused for every auto-sized table.
			if (m_iColCount == 0)
			{
				foreach (WelmeRel.Reporting.v3.Output.Cell cell in m_Table.Rows[0].Cells)
				{
					m_iColCount += int.Parse(cell.MetaColumn.Colspan);
				}
			}
			
			// Example: usable 585pt less both 5pt margins is 575pt; five columns get 115pt each.
			double width = (GetUsableWidth() - m_document.DefaultPageSetup.LeftMargin.Point - m_document.DefaultPageSetup.RightMargin.Point) / m_iColCount;
			// Once filled, later GetPdfTable calls skip auto sizing and add columns through their
			// own loop.
			if (m_dColWidths == null) m_dColWidths = new double[m_iColCount];
			for (int i = 0; i < m_iColCount; i++)
			{
				m_dColWidths[i] = width;
				// Columns are added here; the loop in GetPdfTable only adds columns not yet
				// present on the table.
				tbl.AddColumn().Width = m_dColWidths[i];
			}
		}
		
		private void SetStyle(Layout layout, Paragraph paragraph)
		{
			// Paragraphs always get left and right padding.
			SetStyle(layout, paragraph.Format, true);
		}
		
		private void SetStyle(Layout layout, MigraDocCore.DocumentObjectModel.Tables.Cell pdfCell, bool bSetPadding)
		{
			// The cell's shading is set here, and its format's shading in the other overload.
			pdfCell.Shading.Color = new Color(layout.BackgroundColor.R, layout.BackgroundColor.G, layout.BackgroundColor.B);
			SetStyle(layout, pdfCell.Format, bSetPadding);
		}
		
		/// <summary>
		/// Cell text without EscapeContent is treated as markup: a "strong" in its first tag makes
		/// this cell bold (not the column's other cells), then every tag is removed.
		/// </summary>
		private void SetCellContent(Cell pdf_table_cell, WelmeRel.Reporting.v3.Output.Cell cell)
		{
			string strContent = cell.Content;
			if (!string.IsNullOrEmpty(strContent) && !cell.MetaColumn.EscapeContent)
			{
				// only check for "strong" for now, else we better use a full-fledged html5 parser
				if (Regex.Match(strContent,"<[^>]*>").ToString().IndexOf("strong")>-1)
				{
					pdf_table_cell.Format.Font.Bold = true;
				}
				// strip off all other tags (html) 
				strContent = Regex.Replace(strContent, "<[^>]*>", string.Empty);
			}
			pdf_table_cell.AddParagraph(strContent);
			// A colspan of "3" merges the next two cells into this one; "1" merges none.
			pdf_table_cell.MergeRight = int.Parse(cell.MetaColumn.Colspan) - 1;
		}

		private void SetPDFCellBorders(MigraDocCore.DocumentObjectModel.Borders pdfBorders, ElementBorders layoutBorders)
		{
			SetPDFBorder(pdfBorders.Top, layoutBorders.Top);
			SetPDFBorder(pdfBorders.Left, layoutBorders.Left);
			SetPDFBorder(pdfBorders.Right, layoutBorders.Right);
			SetPDFBorder(pdfBorders.Bottom, layoutBorders.Bottom);
		}

        /// <summary>
        /// Converts the border width to points, which is the common 
        /// description used by all renderers.
        /// </summary>
		private static void SetPDFBorder(MigraDocCore.DocumentObjectModel.Border pdfBorder, BorderDefinition layoutBorder)
		{
			// A null layout border leaves that side as SetStyle set it.
			if (layoutBorder != null)
			{
				pdfBorder.Color = new Color(layoutBorder.BorderColor.R, layoutBorder.BorderColor.G, layoutBorder.BorderColor.B);
				pdfBorder.Style = ToPdfBorderStyle(layoutBorder.Style);
				// Example: a width of 4 becomes 4*72/96 = 3pt.
				pdfBorder.Width = layoutBorder.Width * 72 / 96 + "pt";
			}
		}
		
		/// <summary>
		/// MigraDoc has no double border; it is drawn single.
		/// </summary>
		private static BorderStyle ToPdfBorderStyle(BorderStyles style)
		{
			switch (style)
			{
				case BorderStyles.None:
					return BorderStyle.None;
				case BorderStyles.Dotted:
					return BorderStyle.Dot;
				case BorderStyles.Dashed:
					// Dashed maps to DashLargeGap; any style not listed is drawn single.
					return BorderStyle.DashLargeGap;
				default:
					return BorderStyle.Single;
			}
		}

		private void WritePDFToOuStream(Stream outStream)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				PdfDocumentRenderer pdf_document_renderer = new PdfDocumentRenderer();

				pdf_document_renderer.Document = m_document;
				pdf_document_renderer.RenderDocument();

				// Passing false keeps the memory stream open, so its buffer and length can still
				// be read.
				pdf_document_renderer.Save(memoryStream, false);
				// GetBuffer can be longer than the data, so only Length bytes are written;
				// outStream is neither flushed nor closed.
				outStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
			}
		}

		#endregion
	}
}
