using System.Collections.Generic;
using Privitix.Archiving;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Archiving.Factories;
using WelmeRel.Archiving.Export;
using WelmeRel.Archiving.Export.DAO;
using WelmeRel.Archiving.Metafiles;
using WelmeRel.Archiving.Status;
using WelmeRel.Archiving.Storages;

namespace WelmeRel.Archiving
{
    /// <summary>
    /// The archiving rules and what an export needs before it starts.
    /// </summary>
    public class ArchivingManager
    {
        public List<ArchivingRule> GetArchivingRules(ArchivingRuleKind kind)
        {
            return new ArchivingRuleReaderDAO().GetByKind(kind);
        }

        /// <summary>
        /// Whether the application is among those the rule's application tags cover.
        /// </summary>
        public static bool IsAppliedToApplication(ArchivingRule rule, int iApplicationID)
        {
            return new List<int>(ApplicationTagReader.GetApplicationIDs(rule.ApplicationTags.Keys)).Contains(iApplicationID);
        }

        /// <summary>
        /// Exports the data of the template archiving factories ([Loadable] plug-ins) under the
        /// rule into its storage, in their execution order.
        /// </summary>
        public void ExportTemplates(IStorage storage, ArchivingRule rule)
        {
            TypeCollection types = new TypeCollection();
            types.LoadByBaseType(typeof(ArchivingFactory));
            List<TemplateArchivingFactory> listFactories = new List<TemplateArchivingFactory>();
            foreach (LoadableType type in types)
            {
                TemplateArchivingFactory factory = TypeManager.Load(type, false) as TemplateArchivingFactory;
                if (factory != null)
                    listFactories.Add(factory);
            }
            listFactories.Sort(delegate(TemplateArchivingFactory x, TemplateArchivingFactory y) { return x.ExecutionOrder.CompareTo(y.ExecutionOrder); });
            foreach (TemplateArchivingFactory factory in listFactories)
                factory.Export(rule, storage, new Progress(2));
        }

        /// <summary>
        /// Readies the storage for an export under the rule (one progress section): the rule's
        /// archive GUID (archive_object, made on first use) is added to the storage's GUID list,
        /// which importers read the source of the files from.
        /// </summary>
        public void PrepareStorage(IStorage storage, ArchivingRule rule, Progress progress)
        {
            progress.InitSection(1, "Preparing the storage");

            string strGuid = new ArchiveObjectManager().GetByObjectIDAndType(rule.ID, typeof(ArchivingRule).FullName, true).Guid.ToString();
            GuidFile guids = GuidFile.Load(storage);
            if (!guids.Items.Contains(strGuid))
            {
                guids.Items.Add(strGuid);
                guids.Save(storage);
            }

            progress.Step(1, "Storage prepared");
        }
    }
}
