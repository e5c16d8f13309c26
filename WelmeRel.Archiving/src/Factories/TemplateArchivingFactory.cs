using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.Security;
using WelmeRel.Archiving.Archives;
using WelmeRel.Archiving.Export;
using WelmeRel.Archiving.Import;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving.Factories
{
    /// <summary>
    /// Data archived through the template mechanism: objects of the ObjectTypes (business objects
    /// that implement ITemplate) that GetObjectIDs picks for a rule, exported as template
    /// documents and imported from them.
    /// </summary>
    public abstract class TemplateArchivingFactory : ArchivingFactory
    {
        /// <summary>
        /// Full names of the archived object types.
        /// </summary>
        public abstract string[] ObjectTypes { get; }

        /// <summary>
        /// IDs of the objects that the rule archives.
        /// </summary>
        protected abstract IEnumerable<int> GetObjectIDs(ArchivingRule rule);

        /// <summary>
        /// Exports the objects that the rule archives (of the first object type) into the
        /// storage, each as the template archive of its template record (made where it has none).
        /// </summary>
        public void Export(ArchivingRule rule, IStorage storage, Progress progress)
        {
            List<IArchive> listArchives = new List<IArchive>();
            using (Privitix.Templating.TemplateManager manager = new Privitix.Templating.TemplateManager())
            {
                foreach (int iID in GetObjectIDs(rule))
                {
                    if (manager.GetTemplateByObject(iID, ObjectTypes[0]) == null)
                    {
                        BOItem item = (BOItem)BOBase.CreateObject(ObjectTypes[0]);
                        item.LoadByID(iID);
                        item.UpdateTemplate();
                    }
                    listArchives.Add(new TemplateArchive(manager.GetTemplateByObject(iID, ObjectTypes[0])));
                }
            }
            CreateExporter().Export(listArchives, null, storage, rule, progress);
        }

        public override IArchiveExporter CreateExporter()
        {
            return new TemplateExporter(DataDescription, FilePrefix);
        }

        public override IArchiveImporter CreateImporter(ImportRule rule)
        {
            return new TemplateArchiveImporter(DataDescription, FilePrefix);
        }

        /// <summary>
        /// Whether the '_Master' role of any of the applications lists the object for the
        /// privilege (tag_privileges_obj), i.e. the object is granted in that application.
        /// </summary>
        protected bool IsInApplications(List<int> listApplicationIDs, string strPrivilegeName, int iObjectID)
        {
            foreach (int iApplicationID in new PrivilegeManager().GetApplicationsByAccessRestrictedPrivilegeObject(strPrivilegeName, iObjectID))
            {
                if (listApplicationIDs.Contains(iApplicationID))
                    return true;
            }
            return false;
        }
    }
}
