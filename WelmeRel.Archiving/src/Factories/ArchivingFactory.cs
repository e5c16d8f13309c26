using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Archiving.Export;
using WelmeRel.Archiving.Import;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Factories
{
    /// <summary>
    /// One kind of archived data ([Loadable] subclasses): the storage folder it is kept in, the
    /// prefix of its files, the order kinds are handled in (lower first, so data that others
    /// refer to goes first) and its exporter and importer.
    /// </summary>
    [BaseType(Description = "Archiving factory base.")]
    public abstract class ArchivingFactory : ILoadable
    {
        /// <summary>
        /// Name of the data, also the storage folder it is kept in.
        /// </summary>
        public abstract string DataDescription { get; }

        public abstract string FilePrefix { get; }

        public abstract int ExecutionOrder { get; }

        public abstract IArchiveExporter CreateExporter();

        public abstract IArchiveImporter CreateImporter(ImportRule rule);

        /// <summary>
        /// Whether the storage holds files of this data. A missing folder counts as having no
        /// files; any other storage error is rethrown.
        /// </summary>
        public virtual bool CheckStorageForFiles(Storage storage)
        {
            try
            {
                return storage.GetFileList(DataDescription).Count > 0;
            }
            catch (Exception ex)
            {
                if (storage.IsNotFoundException(ex))
                    return false;
                throw;
            }
        }

        #region ILoadable members

        public virtual List<Type> Dependencies { get { return null; } }

        public void Install(LoadableType loadableType) { }

        public void Upgrade(LoadableType loadableType) { }

        public void Load(LoadableType loadableType) { }

        #endregion
    }
}
