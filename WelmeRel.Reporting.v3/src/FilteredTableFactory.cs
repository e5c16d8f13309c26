/*
 * Turns a DataTable into a Table by grouping its rows through the definition's regions.
 * CreateTable first gives every row a key per region, either 0 or the hash of that region's
 * evaluated expression. buildRegions then starts at the first region, splits the rows into ranges
 * with the region's Build or BuildNOP, and sorts the ranges. For each range it emits the header,
 * then either the next region's output (by recursion) or one item template per row, then the
 * footer. The two compareDataRowContainers overloads order ranges and single rows, either by a
 * column value or by an evaluated expression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Data;
using WelmeRel.Reporting.v3.Output;

namespace WelmeRel.Reporting.v3
{
	public class FilteredTableFactory : ITableFactory		
	{
		/// <summary>
		/// Shared by every call; CreateTable may add default regions to it, and that change stays
		/// on the definition.
		/// </summary>
		private readonly TableDefinition tableDefinition;
		private readonly ReportGenerationContext context;

		public FilteredTableFactory(ReportGenerationContext context, TableDefinition tableDefinition)
		{
			// Both arguments are checked up front, so every later method can use tableDefinition
			// and context without null checks.
			if (tableDefinition == null)
				throw new ArgumentNullException("tableDefinition", "tableDefinition is null.");

			if(context == null)
				throw new ArgumentNullException("context", "context is null.");

			this.tableDefinition = tableDefinition;
			this.context = context;
		}
		
		//a RegionFactory takes as it's argument a list of ranges of rows
		//and divides these ranges into more granular ranges,
		//returning the sum total of rows thereby produced
		delegate IEnumerable<List<DataRowContainer>> RegionFactory(List<DataRowContainer> source);

		
		/// <summary>
		/// Requires a non-null table. The returned Table holds the flat row list produced by
		/// buildRegions for the first region.
		/// </summary>
		public Table CreateTable(DataTable dataTable)
		{
			if (dataTable == null)
				throw new ArgumentNullException("dataTable", "dataTable is null.");

			//make empty table definition the default one if it's empty..
			if (tableDefinition.Regions.Count == 0)
				tableDefinition.SetupDefultRegions();

			List<DataRowContainer> listRows = new List<DataRowContainer>();

			foreach (DataRow row in dataTable.Rows)
			{
				// One key per region, in region order, so key i always belongs to Regions[i].
				List<int> inx= new List<int>();
				foreach (RegionDefinition region in tableDefinition.Regions)
				{
					if (String.IsNullOrEmpty(region.Expression))
					{
						inx.Add(0);
					}
					else
					{
						// The resolver sees a container with only the row set and null key arrays,
						// since the keys are still being computed.
						ReportExpressionParser expParser = new ReportExpressionParser(new RegionRowVariableResolver(new DataRowContainer(null, null, row), context));
						string result = expParser.ParseExpression(region.Expression);
						// Rows whose expressions evaluate to the same string get the same key; for
						// example, two rows both yielding "North" share a key.
						inx.Add(result.GetHashCode());
					}

				}
				listRows.Add(new DataRowContainer(inx.ToArray(),null, row));
				
			}
			// The recursion always begins at the first region with every row of the table.
			List<Row> list = buildRegions(listRows, tableDefinition.Regions[0]);
			Table table = new Table(tableDefinition, list);
			return table;
		}

		//for each range of rows, the header, body and footer template
		//of the region at the given index is applied
		//also, the regions are applied recursively to the ranges that
		//each region returns
		private List<Row> buildRegions(List<DataRowContainer> rows, RegionDefinition region)
		{
			// The position of the region decides whether a deeper region exists below it.
			int index = tableDefinition.Regions.IndexOf(region);

			RegionFactory isu;
			if (String.IsNullOrEmpty(region.Expression))
			{
				// A region without an expression is passed to BuildNOP instead of Build.
				isu = region.BuildNOP;
			}
			else
			{
				isu = region.Build;
			}

			List<Row> buildregionList = new List<Row>();

			// The enumerable from the factory is copied into a list so the ranges can be sorted in
			// place.
			List<List<DataRowContainer>> ranges =
				new List<List<DataRowContainer>>(isu(rows));

			// Ranges are ordered by this region's own sort settings, comparing the first row of
			// each range.
			sortRanges(ranges, region.SortExpression, region.SortDirection, context);

			foreach (List<DataRowContainer> groupRange in ranges)
			{
				WelmeRel.Reporting.v3.DataRowContainer.PreviousNext prev;
				WelmeRel.Reporting.v3.DataRowContainer.PreviousNext next;
				
				// Rows inside every range are sorted by the first region's sort settings at every
				// nesting level.
				sort(groupRange, tableDefinition.Regions[0].SortExpression, tableDefinition.Regions[0].SortDirection, context);
				buildregionList.AddRange(region.ApplyHeaderTemplate(groupRange,context));
				

				// Only the innermost region emits item rows; the outer regions wrap the output of
				// the deeper regions with their header and footer.
				if ((index + 1) < tableDefinition.Regions.Count)
				{
					//recursive call
					buildregionList.AddRange(buildRegions(groupRange, tableDefinition.Regions[index + 1]));
				}
				else
				{
					
					for (int iIndex = 0; iIndex < groupRange.Count; iIndex += 1)
					{
						// dr is a copy of the struct, so the Previous and Next set below reach
						// only the container passed to ApplyItemTemplate, not the stored list
						// entry.
						WelmeRel.Reporting.v3.DataRowContainer dr = groupRange[iIndex];

						// At the range ends these return an empty container; for a range of three
						// rows, row 0 has an empty Previous and Next returns row 1.
						prev = delegate { return (iIndex - 1) >= 0 ? groupRange[iIndex - 1] : new DataRowContainer(); };
						next = delegate { return (iIndex) < groupRange.Count - 1 ? groupRange[iIndex + 1] : new DataRowContainer(); };

						dr.Previous = prev;
						dr.Next = next;

						// Items are always rendered with the first region's item template.
						List<Row> rowlist = tableDefinition.Regions[0].ApplyItemTemplate(dr, context);
						foreach (Row row in rowlist)
						{
							// Row numbering restarts at 0 in each range and is shared by all rows
							// that one item template produces.
							row.Index = iIndex;
							buildregionList.Add(row);
						}

					}
				}
				// The footer follows the header, nested content and items of the same range.
				buildregionList.AddRange(region.ApplyFooterTemplate(groupRange,context));

			}
			return buildregionList;
		}

		/// <summary>
		/// Does nothing for an empty expression or no ranges; List.Sort is not stable, so ranges
		/// that compare equal may come out in any order.
		/// </summary>
		private static void sortRanges(List<List<DataRowContainer>> ranges, string strSortExpression, string strSortDirection, ReportGenerationContext context)
		{
			if (!string.IsNullOrEmpty(strSortExpression) && ranges.Count > 0)
			{
				// Upper-casing lets "desc" in any letter case reverse the order.
				strSortDirection = !string.IsNullOrEmpty(strSortDirection) ? strSortDirection.ToUpperInvariant() : strSortDirection;
				// Square brackets are removed to get a column name, so "[Speed]" is looked up as
				// the column Speed.
				string strSortField = Regex.Replace(strSortExpression, @"\[|\]", "");

				ranges.Sort(
					delegate(List<DataRowContainer> left, List<DataRowContainer> right)
					{
						return compareDataRowContainers(strSortExpression, strSortDirection, strSortField, left, right, context);
					});
			}
		}

		/// <summary>
		/// Compares two ranges by their first rows, so every range must hold at least one row. A
		/// null DataRow on either side gives 0. With a matching column, values are compared
		/// directly, and 0 is returned unless both are IComparable. Otherwise the expression is
		/// evaluated for each range: null or string first values are compared as case-insensitive
		/// invariant strings, same-typed comparable values with CompareTo, and anything else as
		/// strings.
		/// </summary>
		private static int compareDataRowContainers(string strSortExpression, string strSortDirection, string strSortField, List<DataRowContainer> left, List<DataRowContainer> right,ReportGenerationContext context)
		{
			object leftObject = null;
			object rightObject = null;
			ParseResult leftResult = null;
			ParseResult rightResult = null;

			int iCompResult = 0;

			if (left[0].DataRow != null && right[0].DataRow != null)
			{
				if (left[0].DataRow.Table.Columns.Contains(strSortField))
				{
					IComparable leftComparable = left[0].DataRow[strSortField] as IComparable;
					IComparable rightComparable = right[0].DataRow[strSortField] as IComparable;

					if (leftComparable != null && rightComparable != null)
					{
						iCompResult = leftComparable.CompareTo(rightComparable);
					}
				}
				else
				{
					ReportExpressionParser expParserLeft = new ReportExpressionParser(new RegionRowVariableResolver(left, context));
					ReportExpressionParser expParserRight = new ReportExpressionParser(new RegionRowVariableResolver(right, context));
					
					leftResult = expParserLeft.ParseReportExpression(strSortExpression);
					rightResult = expParserRight.ParseReportExpression(strSortExpression);

					if (leftResult != null && rightResult != null 
						&& leftResult.ResolvedValues.Count > 0 && rightResult.ResolvedValues.Count > 0)
					{
						leftObject = expParserLeft.ParseReportExpression(strSortExpression).ResolvedValues[0].Value;
						rightObject = expParserRight.ParseReportExpression(strSortExpression).ResolvedValues[0].Value;
					}

					if (leftObject == null || leftObject is string)
					{
						// Null values or non numbers/strings should be compared as strings
						
						string strLeftCompareString = expParserLeft.ParseReportExpression(strSortExpression).FormatInvariant();
						string strRightCompareString = expParserRight.ParseReportExpression(strSortExpression).FormatInvariant();

						iCompResult = String.Compare(strLeftCompareString, strRightCompareString, StringComparison.InvariantCultureIgnoreCase);
					}
					else if (rightObject != null && leftObject.GetType() == rightObject.GetType() && rightObject is IComparable)
					{
						iCompResult = ((IComparable)leftObject).CompareTo(rightObject);
					}
					else
                    {
						//types are not identical, and number, and compared as string
						string strLeftCompareString = expParserLeft.ParseReportExpression(strSortExpression).FormatInvariant();
						string strRightCompareString = expParserRight.ParseReportExpression(strSortExpression).FormatInvariant();

						iCompResult = String.Compare(strLeftCompareString, strRightCompareString, StringComparison.InvariantCultureIgnoreCase);
					}
				}
			}

			// Only "DESC" negates the result; any other direction, including null, sorts
			// ascending.
			return strSortDirection == "DESC" ? iCompResult * -1 : iCompResult;
		}

		/// <summary>
		/// Sorts one range in place with the single-row comparison and does nothing for an empty
		/// expression or an empty range.
		/// </summary>
		private static void sort(List<DataRowContainer> range,string strSortExpression, string strSortDirection, ReportGenerationContext context)
		{
			if (!string.IsNullOrEmpty(strSortExpression) && range.Count > 0)
			{
				strSortDirection = !string.IsNullOrEmpty(strSortDirection) ? strSortDirection.ToUpperInvariant() : strSortDirection;
				string strSortField = Regex.Replace(strSortExpression, @"\[|\]", "");
								
				range.Sort(
					delegate(DataRowContainer left, DataRowContainer right)
					{
						return compareDataRowContainers(strSortExpression,strSortDirection,strSortField,left,right, context);
					});
			}
		}

		/// <summary>
		/// Works like the range overload on single rows, except that a non-comparable column value,
		/// such as DBNull, sorts before a comparable one. For example, left DBNull and right 5 give
		/// -1, so such rows come first when ascending and last under "DESC".
		/// </summary>
		private static  int compareDataRowContainers(string strSortExpression, string strSortDirection, string strSortField, DataRowContainer left, DataRowContainer right,ReportGenerationContext context)
		{
			object leftObject = null;
			object rightObject = null;
			ParseResult leftResult = null;
			ParseResult rightResult = null;

			int iCompResult = 0;

			if (left.DataRow != null && right.DataRow != null)
			{
				if (left.DataRow.Table.Columns.Contains(strSortField))
				{
					IComparable leftComparable = left.DataRow[strSortField] as IComparable;
					IComparable rightComparable = right.DataRow[strSortField] as IComparable;

					if (leftComparable != null && rightComparable != null)
					{
						iCompResult = leftComparable.CompareTo(rightComparable);
					}
					else if (leftComparable == null && rightComparable != null)
					{
						iCompResult = -1;
					}
					else if (rightComparable == null && leftComparable != null)
					{
						iCompResult = 1;
					}
					else
					{
						iCompResult = 0;
					}


				}
				else
				{
					ReportExpressionParser expParserLeft = new ReportExpressionParser(new RegionRowVariableResolver(left,context));
					ReportExpressionParser expParserRight = new ReportExpressionParser(new RegionRowVariableResolver(right,context));
					
					leftResult = expParserLeft.ParseReportExpression(strSortExpression);
					rightResult = expParserRight.ParseReportExpression(strSortExpression);


					if (leftResult != null && rightResult != null
						&& leftResult.ResolvedValues.Count > 0 && rightResult.ResolvedValues.Count > 0)
					{
						leftObject = expParserLeft.ParseReportExpression(strSortExpression).ResolvedValues[0].Value;
						rightObject = expParserRight.ParseReportExpression(strSortExpression).ResolvedValues[0].Value;
					}

					if (leftObject == null || leftObject is string)
					{
						// Null values or non numbers/strings should be compared as strings
						string strLeftCompareString = expParserLeft.ParseReportExpression(strSortExpression).FormatInvariant();
						string strRightCompareString = expParserRight.ParseReportExpression(strSortExpression).FormatInvariant();

						iCompResult = String.Compare(strLeftCompareString, strRightCompareString, StringComparison.InvariantCultureIgnoreCase);
					}
					else if (rightObject != null && leftObject.GetType() == rightObject.GetType() && rightObject is IComparable)
					{
						iCompResult = ((IComparable)leftObject).CompareTo(rightObject);
					}
					else
					{
						//types are not identical, and number, and compared as string
						string strLeftCompareString = expParserLeft.ParseReportExpression(strSortExpression).FormatInvariant();
						string strRightCompareString = expParserRight.ParseReportExpression(strSortExpression).FormatInvariant();

						iCompResult = String.Compare(strLeftCompareString, strRightCompareString, StringComparison.InvariantCultureIgnoreCase);
					}
				}
			}

			return strSortDirection == "DESC" ? iCompResult * -1 : iCompResult;
		}
	}
}
