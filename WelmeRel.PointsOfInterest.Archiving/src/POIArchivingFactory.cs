/*
 * Defines the POI archiving job on top of the category factory's rule handling. It names its data
 * and file prefix "POI" and has execution order 300, against 100 for the category factory it
 * extends. Export and import go through POIExporter and POIImporter, both given the "POI" data
 * description.
 */
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Storages;
using WelmeRel.Archiving.Factories;
using System;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Reflection;
using WelmeRel.CustomFields;

namespace WelmeRel.PointsOfInterest.Archiving
{
    [Loadable(Description = "POI Archiving Factory", Installable = true)]
    public class POIArchivingFactory : POICategoryArchivingFactory
    {
        #region ArchivingFactory Overrides

        public override string DataDescription
        {
            get
            {
                return "POI";
            }
        }

        public override string FilePrefix
        {
            get
            {
                return "POI";
            }
        }

        public override int ExecutionOrder
        {
            get
            {
                return 300;
            }
        }

        public override WelmeRel.Archiving.Export.IArchiveExporter CreateExporter()
        {
            return new POIExporter(DataDescription, this.FilePrefix);
        }

        public override WelmeRel.Archiving.Import.IArchiveImporter CreateImporter(WelmeRel.Archiving.Import.ImportRule rule)
        {
            return new POIImporter(DataDescription);
        }

        /// <summary>
        /// Tells whether the storage holds any file under "POI". A not-found error from the storage
        /// counts as no files and returns false. Any other exception is rethrown unchanged.
        /// </summary>
        public override bool CheckStorageForFiles(Storage storage)
        {
            try
            {
                return storage.GetFileList(DataDescription).Count > 0;
            }
            catch (Exception ex)
            {
                if (storage.IsNotFoundException(ex))
                {
                    return false;
                }
                else
                    throw;
            }
        }

        #endregion
    }
}
