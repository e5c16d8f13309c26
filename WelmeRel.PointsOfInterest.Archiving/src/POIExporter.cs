/*
 * Writes the locations of the exported POI categories to a timestamped CSV, optionally zipped, and
 * marks each written location as exported under the rule. Export maps each category ID from the
 * incoming template archives to its template GUID. It then asks ArchivingLocationReader for the
 * locations in those categories that need exporting, gathers their custom field values, and writes
 * one row per location. Storing the file and committing the transaction come after every row is
 * written, so an exception on the way skips the commit. Errors are logged, set on the progress and
 * rethrown, and FinalizeExport runs in every case.
 */
using WelmeRel.Archiving.Writers;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Export;
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Functional.Linq;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.DAO;
using Ionic.Zip;
using NLog;
using WelmeRel.CustomFields;
using WelmeRel.PointsOfInterest.Service;
using WelmeRel.Import;

namespace WelmeRel.PointsOfInterest.Archiving
{
    public class POIExporter : TemplateExporter
    {
        private static Logger _nlog = LogManager.GetCurrentClassLogger();

        public POIExporter(string strFolderName, string strFilePrefix)
            : base(strFolderName, strFilePrefix)
        {
        }

        public override void Export(IEnumerable<IArchive> archives, IArchiveWriter writer, IStorage storage, ArchivingRule rule, Progress progress)
        {
            try
            {

                Dictionary<int, Guid> ExportedPOICategory = new Dictionary<int, Guid>();
                // Each archive is cast to TemplateArchive, so any other IArchive kind throws here.
                // If two archives share an object ID, the later GUID wins.
                foreach (TemplateArchive Archive in archives)
                {
                    ExportedPOICategory[Archive.Template.ObjectID] = Archive.Template.TemplateGuid;
                }

                Dictionary<string, bool> customFields = new Dictionary<string, bool>();
                List<PointsOfInterestFacade.LocationBag> listPOI = new List<PointsOfInterestFacade.LocationBag>();

                ArchivingLocationReader APReader = new ArchivingLocationReader();
                // The category IDs act as the query's filter, and rule.ID selects which export
                // state rows count.
                IEnumerable<Location> enumLocations = APReader.GetLocations(ExportedPOICategory.Keys.ToArray<int>(), rule.ID);

                // Counting enumerates the query, and the foreach below enumerates it again, which
                // runs the SQL a second time.
                progress.InitSection(enumLocations.Count(), "Exporting POIs");

                foreach (Location Location in enumLocations)
                {
                    Dictionary<string, string> CustomFieldData = new Dictionary<string, string>();
                    CustomFieldValueReader Reader = new CustomFieldValueReader();
                    List<CustomFieldValueBag> list = new List<CustomFieldValueBag>();

                    //Add from location settings
                    list.AddRange(Reader.GetCustomFieldValueByObjectIDAndNamespace((int)Location.ID, "poi"));
                    for (int i = 0; i < list.Count; i++)
                    {
                        CustomFieldTemplateItemWriter templateItem = new CustomFieldTemplateItemWriter();
                        templateItem.LoadByID(list[i].TemplateItemID);
                        CustomFieldDesignerItemWriter designerItem = new CustomFieldDesignerItemWriter();
                        designerItem.LoadByID(templateItem.DesignerItemID);

                        string strColName = _applyQuotesIfNeeded(designerItem.Label);
                        // When two values of one location share a label, only the first is kept.
                        // customFields gathers the labels of all locations to build the shared
                        // header.
                        if (!CustomFieldData.ContainsKey(strColName))
                        {
                            CustomFieldData.Add(strColName, list[i].Value);
                            customFields[strColName] = true;
                        }
                    }
                    listPOI.Add(new PointsOfInterestFacade.LocationBag(Location.ID, Location.Position, Location.PointOfInterest, Location.Description, Location.CategoryID, false, CustomFieldData, Location.Revision));
                }

                // When no location needs exporting, no file is written and no export state
                // changes.
                if (listPOI.Count > 0)
                {
                    // This timestamp format is what POIImporter parses back from file names. It
                    // sorts the same way as the time it stands for.
                    string strNow = DateTime.UtcNow.ToString("yyyy-MM-dd HHmmss");
                    string filename = string.Format("POI {0}.csv", strNow);
                    string strPOIFilename = storage.EnsurePath("POI", filename);
                    using (MemoryStream streamPOIData = new MemoryStream())
                    {
                        using (StreamWriter wr = new StreamWriter(streamPOIData))
                        {
                            // Seven fixed columns come first, then one column for each custom
                            // field label.
                            wr.Write("Latitude,Longitude,Name,_Description,_Custom ID,ApplicationGuid,LocationCategoryGuid");

                            foreach (string colTitlename in customFields.Keys)
                            {
                                wr.Write("," + colTitlename);
                            }

                            using (AutoTransaction _t = new AutoTransaction())
                            {
                                foreach (PointsOfInterestFacade.LocationBag location in listPOI)
                                {
                                    wr.WriteLine();
                                    // Uses invariant culture with at most six decimals, so
                                    // 50.1234567 is written as 50.123457 and 4.5 stays 4.5. The
                                    // decimal separator is never a comma.
                                    wr.Write(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.######},{1:0.######},", location.Position.Latitude, location.Position.Longitude));
                                    wr.Write(_applyQuotesIfNeeded(location.PointOfInterest) + ",");
                                    wr.Write(_applyQuotesIfNeeded(location.Description) + ",");

                                    ImportRefReader importRefReader = new ImportRefReader();
                                    // The import reference of the location supplies the custom ID
                                    // and application GUID columns.
                                    ImportRefBag importRefbag = importRefReader.GetByIDAndRefBOType(location.ID, typeof(Location).FullName);

                                    wr.Write(_applyQuotesIfNeeded(importRefbag.CustomID) + ",");
                                    wr.Write(_applyQuotesIfNeeded(importRefbag.ApplicationGuid) + ",");
                                    // The locations come only from categories in this map, so
                                    // their category ID is always a key.
                                    wr.Write(_applyQuotesIfNeeded(ExportedPOICategory[location.CategoryID].ToString()));

                                    // Header and rows both iterate the same customFields
                                    // dictionary, which is no longer changed at this point, so the
                                    // columns line up. A location without a value leaves an empty
                                    // cell after the comma.
                                    foreach (string colTitlename in customFields.Keys)
                                    {
                                        wr.Write(",");
                                        string valueCF;
                                        if (location.CustomFieldsValue.TryGetValue(colTitlename, out valueCF))
                                        {
                                            wr.Write(_applyQuotesIfNeeded(valueCF));
                                        }
                                    }

                                    // Writes the export state that the reader's query compares
                                    // against the location revision on later runs.
                                    ExportStateWriter exportState = new ExportStateWriter();
                                    exportState.Update(rule, new POIArchive((int)location.ID));

                                    progress.Step(1, "Exported POI ID=" + location.ID);
                                }

                                // Flushing is needed so the text still buffered in the
                                // StreamWriter reaches the memory stream before it is copied to
                                // storage.
                                wr.Flush();
                                streamPOIData.Seek(0, SeekOrigin.Begin);
                                if (!rule.IsCompressed)
                                {
                                    using (StreamWriter fileAccount = storage.GetStreamWriter(strPOIFilename, false))
                                    {
                                        streamPOIData.WriteTo(fileAccount.BaseStream);
                                        fileAccount.Flush();
                                    }
                                }
                                else
                                {
                                    // Swaps the four-character ".csv" ending for ".zip". The entry
                                    // inside the zip keeps the .csv name.
                                    string zipFilename = strPOIFilename.Substring(0, strPOIFilename.Length - 4) + ".zip";
                                    using (StreamWriter zipfile = storage.GetStreamWriter(zipFilename, false))
                                    {
                                        using (ZipFile zip = new ZipFile())
                                        {
                                            zip.AddEntry(filename, streamPOIData.ToArray());
                                            zip.Save(zipfile.BaseStream);
                                        }
                                        zipfile.Flush();
                                    }
                                }
                                // Committing comes only after the file is stored, so the export
                                // state is saved together with a written file.
                                _t.Commit();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _nlog.ErrorException(ex.GetType().ToString(), ex);
                progress.Error = ex;
                throw;
            }
            finally
            {
                FinalizeExport(storage, progress);
            }
        }

        /// <summary>
        /// Turns null into an empty field and quotes an empty string, so the two differ in the
        /// output. A value containing a comma, CR, LF or double quote is wrapped in quotes with
        /// inner quotes doubled, so a"b,c becomes "a""b,c".
        /// </summary>
        private string _applyQuotesIfNeeded(string strData)
        {
            if (strData == null)
                return "";
            if ((strData == "") || strData.Contains(",") || strData.Contains("\n") || strData.Contains("\r") || strData.Contains("\""))
                return "\"" + strData.Replace("\"", "\"\"") + "\"";
            else
                return strData;
        }

    }
}
