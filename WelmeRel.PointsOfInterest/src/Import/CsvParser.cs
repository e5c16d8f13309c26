/*
 * Turns a delimited text stream into point-of-interest records. m_ReadCsv splits the stream into
 * trimmed rows of fields, using m_ReadCsvField for quotes, and Parse treats the first row as
 * headers and each later row as one point. The first three columns are latitude, longitude and
 * name by position. Later columns are matched by header name, and any unrecognised header becomes
 * a custom field. A bad row throws, so no partial list is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace WelmeRel.PointsOfInterest.Import
{
	/// <summary>
	/// Parses CSV-files and returns one or more points of interest.
	/// </summary>
	public class CsvParser : IPointOfInterestParser
	{
		/// <summary>
		/// Parses CSV stream and returns a list with points of interest.
		/// </summary>
		/// <param name="stream">CSV file stream to parse, eg. as input into an HTTP Post request.</param>
		/// <returns>List of <see cref="PointOfInterestBag"/></returns>
		public List<PointOfInterestBag> Parse(Stream stream)
		{
			List<PointOfInterestBag> lstResult = new List<PointOfInterestBag>();

			string[][] strHeaderAndEntries = m_ReadCsv(stream);
			if(strHeaderAndEntries.Length > 0 && strHeaderAndEntries[0].Length > 0)
			{
				string[] strHeaders = strHeaderAndEntries[0];
				// FindIndex yields -1 when the header is absent, so template mode needs an
				// ApplicationGuid header placed after the three fixed columns.
				bool bTemplateMode = Array.FindIndex(strHeaders, delegate(string x) { return x == "ApplicationGuid"; }) > 2;

				for(int i = 1; i < strHeaderAndEntries.Length; i++)
				{
					string[] strValues = strHeaderAndEntries[i];

					if(strValues.Length >= 3)
					{
						double dblLat = 0;
						double dblLon = 0;

						// Invariant culture requires '.' as the decimal point, as in "59.91". The
						// reported line is i + 1 counted over non-blank rows, so it can differ
						// from the file line when blank lines were skipped.
						if(!double.TryParse(strValues[0], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblLat))
						{
							throw new Exception(string.Format("CSV: Invalid data on line {0}. \"{1}\" is not a valid latitude.", i + 1, strValues[0]));
						}

						if(!double.TryParse(strValues[1], NumberStyles.Float, NumberFormatInfo.InvariantInfo, out dblLon))
						{
							throw new Exception(string.Format("CSV: Invalid data on line {0}. \"{1}\" is not a valid longitude.", i + 1, strValues[1]));
						}

						string strName = strValues[2];

						if(string.IsNullOrEmpty(strName))
						{
							throw new Exception(string.Format("CSV: Invalid name on line {0}.", i + 1));
						}

						int iPtr = 3;
						string strDescription = string.Empty;
						string strCustomID = string.Empty;
						string strApplicationGuid = null;
						string locationCategoryGuid = string.Empty;
						Dictionary<string,string> customFields = new Dictionary<string, string>();

						// The loop stops at whichever of the row or the header row is shorter, so
						// extra values are ignored and missing ones keep the defaults above. A
						// header repeated among the unrecognised columns makes Dictionary.Add
						// throw.
						while(iPtr < strValues.Length && iPtr < strHeaders.Length)
						{
							if(strHeaders[iPtr] == "_Description")
							{
								strDescription = strValues[iPtr];
							}
							else if(strHeaders[iPtr] == "_Custom ID")
							{
								strCustomID = strValues[iPtr];
							}
							else if(strHeaders[iPtr] == "ApplicationGuid")
							{
								strApplicationGuid = strValues[iPtr];
							}
							else if(strHeaders[iPtr] == "LocationCategoryGuid")
							{
								locationCategoryGuid = strValues[iPtr];
							}
							else
								customFields.Add( strHeaders[iPtr] , strValues[iPtr] );
							iPtr++;
						}

						// In template mode a row with no ApplicationGuid value gets an empty
						// string rather than null. ImportControl replaces only null with the
						// current application's GUID, so such rows keep the empty GUID.
						if (bTemplateMode && string.IsNullOrEmpty(strApplicationGuid))
                        {
							strApplicationGuid = "";
						}

						lstResult.Add(new PointOfInterestBag(dblLat, dblLon, strName, strDescription, strCustomID, strApplicationGuid, customFields, locationCategoryGuid));
					}
					else
					{
						throw new Exception(string.Format("CSV: Invalid format on line {0}.", i + 1));
					}
				}
			}
			else
			{
				throw new Exception(string.Format("CSV: Invalid format."));
			}
			
			return lstResult;
		}

		private string[][] m_ReadCsv(Stream stream)
		{
			List<string[]> lstResult = new List<string[]>();

			// The reader detects the encoding from a byte order mark and, when disposed, also
			// closes the caller's stream.
			using(StreamReader streamReader = new StreamReader(stream, true))
			{
				while(!streamReader.EndOfStream)
				{
					string strLine = streamReader.ReadLine();
					strLine = strLine.Trim();
					// Stripping edge commas and semicolons drops empty leading and trailing
					// fields. For example, ",b,c" becomes "b,c", which shifts every column left by
					// one.
					strLine = strLine.Trim(new char[] { ',', ';' });

					if(!string.IsNullOrEmpty(strLine))
					{
						// Semicolons become commas before splitting, even inside quotes, where
						// they stay part of the one quoted value.
						strLine = strLine.Replace(';', ',');
						
						List<string> lstValues = new List<string>();
						for(int ixChar=0; ixChar<strLine.Length; ixChar++)
						{
							// m_ReadCsvField leaves ixChar on the separating comma, and the loop
							// increment steps past it. For example, "a,,b" yields "a", "" and "b".
							string strValue = m_ReadCsvField(strLine, ref ixChar);
							strValue = strValue.Trim();
							lstValues.Add(strValue);
						}

						lstResult.Add(lstValues.ToArray());
					}
				}
			}

			return lstResult.ToArray();
		}

		/// <summary>
		/// Reads one value from the CSV string.
		/// </summary>
		private string m_ReadCsvField(string strLine, ref int i)
		{
			StringBuilder bld = new StringBuilder();
			bool bQuoteMode = false;

			for(; i<strLine.Length; i++)
			{
				char c = strLine[i];

				if(c == ',' && !bQuoteMode)
				{
					break;
				}
				else if(c == '"')
				{
					// Inside quotes, a doubled quote adds one literal quote, but only when another
					// character follows the pair. Every other quote just toggles quote mode and is
					// dropped, so ab"c,d"e reads as the single value abc,de.
					if(bQuoteMode == true && i + 2 < strLine.Length && strLine[i + 1] == '"')
					{
						i++;
					}
					else
					{
						bQuoteMode = !bQuoteMode;
						continue;
					}
				}

				bld.Append(c);
			}

			return bld.ToString();
		}
	}
}
