/*
 * Imports POI CSV files, plain or zipped, that are newer than the last import date stored for the
 * archive GUID and folder. Import loads metadata, reads that date and runs DoImport in one
 * transaction. It moves the date forward only when something was imported or licensed and the
 * storage is not a DirectStorage. DoImport filters and sorts file names by their embedded
 * timestamp. _importPOICsv parses each file and saves every POI, and the category and custom field
 * manager caches are shared across all files of one run.
 */
using WelmeRel.Archiving.Metafiles;
using WelmeRel.Archiving.Import;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving;
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.DAO;
using WelmeRel.PointsOfInterest.Import;
using Privitix.Geo;
using WelmeRel.CustomFields;
using Privitix.Templating;
using WelmeRel.Import;

namespace WelmeRel.PointsOfInterest.Archiving
{
    public class POIImporter : ArchiveImporter
    {
        private string _strFolder;
        /// <summary>
        /// Import sets this before DoImport runs, and _importPOICsv steps it for every POI.
        /// </summary>
        protected Progress _progress = null;

        public POIImporter(string strFolder)
        {
            _strFolder = strFolder;
        }

        protected virtual ImportOutcome DoImport(string strFolderName, DateTime dtLastImported, ref DateTime dtNewLastImported)
        {
            ImportOutcome outcome = ImportOutcome.NotImported;

            List<string> listNewFiles = _storage.GetFileList("POI");

            string strLastImported = "POI " + dtLastImported.ToString("yyyy-MM-dd HHmmss");
            // Drops each file whose forename compares at or before "POI " plus the last imported
            // timestamp. A file carrying exactly that timestamp compares equal and is skipped.
            listNewFiles.RemoveAll(delegate(string x) { return ArchivingIO.GetForename(x).CompareTo(strLastImported) <= 0; });
            // The timestamp format sorts in time order, so the last entry is the newest file.
            listNewFiles.Sort();

            //Caching
            Dictionary<string, LocationCategoryWriter> dicGuidCategory = new Dictionary<string, LocationCategoryWriter>();
            Dictionary<string, POICustomFieldManager> dicCategoryGuidCustomFieldManager = new Dictionary<string, POICustomFieldManager>();
            TemplateManager tm = new TemplateManager();
            ImportRefReader refReader = new ImportRefReader();
            LocationReader locReader = new LocationReader();

            foreach (string strFile in listNewFiles)
            {
                if (strFile.EndsWith(".csv"))
                {
                    // Outcomes are OR'ed, so a single imported file marks the run as Imported.
                    outcome |= _importPOICsv(dicGuidCategory, dicCategoryGuidCustomFieldManager, tm, refReader, locReader, strFile, this._storage, listNewFiles.Count);
                }
                else
                {
                    // A file that is not .csv is unpacked to temporary files, and each of them is
                    // imported with the same caches.
                    outcome |= ImportFromTemporaryUnzippedFiles(strFile, delegate(string strTmpFile, IStorage folderTarget) {
                        return _importPOICsv(dicGuidCategory, dicCategoryGuidCustomFieldManager, tm, refReader, locReader, strTmpFile, folderTarget, listNewFiles.Count);
                    });
                }
            }

            // Update last imported date
            if (listNewFiles.Count > 0)
            {
                // Last one is the newest
                string strName = listNewFiles[listNewFiles.Count - 1];
                // Reads the 17 characters just before the last '.' as a UTC timestamp, so "POI
                // yyyy-MM-dd HHmmss.zip" gives "yyyy-MM-dd HHmmss". The stored date only ever
                // moves forward.
                DateTime dtLastAdded = DateTime.ParseExact(strName.Substring(strName.LastIndexOf('.') - 17, 17), "yyyy-MM-dd HHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal);
                if (dtLastAdded > dtNewLastImported)
                    dtNewLastImported = dtLastAdded;
            }
            return outcome;
        }

        private ImportOutcome _importPOICsv(Dictionary<string, LocationCategoryWriter> dicGuidCategory, Dictionary<string, POICustomFieldManager> dicCategoryGuidCustomFieldManager, TemplateManager tm, ImportRefReader refReader, LocationReader locReader, string strFile, IStorage storage, int iFileCount)
        {
            ImportOutcome outcome = ImportOutcome.NotImported;
            storage.ReadStream(strFile, delegate(Stream stream)
            {
                // Read all
                List<PointOfInterestBag> listPOIs = new CsvParser().Parse(stream);

                foreach (PointOfInterestBag poiBag in listPOIs)
                {
                    // First check category
                    LocationCategoryWriter category;
                    POICustomFieldManager customFieldManager = null;
                    // On a cache miss the template GUID is resolved to the category's object ID. A
                    // malformed GUID makes new Guid throw. Only a category that loads as existing
                    // is cached, so a missing one is looked up again on each of its rows. A
                    // category with ApplicationID 0 gets no custom field manager.
                    if (!dicGuidCategory.TryGetValue(poiBag.LocationCategoryGuid, out category))
                    {
                        TemplateBag templateBag = tm.GetTemplateByGuid(new Guid(poiBag.LocationCategoryGuid));

                        category = new LocationCategoryWriter();
                        category.LoadByID(templateBag.ObjectID);
                        if (!category.IsNew)
                        {
                            dicGuidCategory[poiBag.LocationCategoryGuid] = category;
                            if (category.ApplicationID > 0)
                            {
                                customFieldManager = new POICustomFieldManager(category.ApplicationID);
                                customFieldManager.LoadTemplate(category.CustomFieldTemplateID);
                            }
                        }
                        dicCategoryGuidCustomFieldManager[poiBag.LocationCategoryGuid] = customFieldManager;
                    }
                    else
                    {
                        dicCategoryGuidCustomFieldManager.TryGetValue(poiBag.LocationCategoryGuid, out customFieldManager);
                    }

                    // The custom field manager passed here may be null when the category has none.
                    POIManager.SaveBag(customFieldManager, refReader, locReader, poiBag, category.ID, poiBag.ApplicationGuid);

                    // Each file adds up to 1/iFileCount of progress. With 4 files and 50 POIs in
                    // one of them, each POI steps 1/4/50 = 0.005.
                    _progress.Step(1d / iFileCount / listPOIs.Count, "Imported POI " + poiBag.PointOfInterest);
                    outcome = ImportOutcome.Imported;
                }
            });
            return outcome;
        }

        #region ArchiveImporter Members

        public override ImportOutcome Import(string strSingleUsername, IStorage storage, DateTime start, DateTime end, bool useLicenses, ImportProgress progress)
        {
            _progress = progress;

            this.LoadMetadata(storage);

            TemplateImportStateManager states = new TemplateImportStateManager();
            // The first item of the loaded GUID file is the key under which import dates are
            // stored.
            string guid = m_guidFile.Items[0];
            DateTime dtLast = states.GetLastImportedDate(guid, _strFolder);
            DateTime dtNewLast = dtLast;

            ImportOutcome outcome;

            using (AutoTransaction _t = new AutoTransaction())
            {

                outcome = DoImport(_strFolder, dtLast, ref dtNewLast);

                if (!(storage is DirectStorage))
                {
                    // A bit test: either the Imported or the Licensed flag is enough to move the
                    // date.
                    if ((outcome & (ImportOutcome.Imported | ImportOutcome.Licensed)) > 0)
                    {
                        states.UpdateLastImportedDate(guid, _strFolder, dtNewLast);
                    }
                }

                _t.Commit();
            }

            return outcome;
        }

        #endregion
    }
}
