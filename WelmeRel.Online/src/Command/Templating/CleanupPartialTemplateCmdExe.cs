/*
 * Executes _CleanupPartialTemplate. DoProcessSentence collects three Guids from FRVAL sentences,
 * and Commit uses them to decide whether the source template's children are removed from the
 * target. Removal happens only when the target holds no merge of the source, or exactly one merge
 * whose reference Guid is empty. The command runs synchronously and expects no acknowledgement,
 * and Begin and Rollback do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Nmea;
using WelmeRel.Online.Templating;
using Privitix.Templating.DAO;
using Privitix.Templating;
using NLog;
using Privitix.Reflection;
using Privitix.Message;

namespace WelmeRel.Online.Command.Templating {
  [LoadableAttribute(Installable = true, Description = "Removes Template Children")]
  public class CleanupPartialTemplateCmdExe : OutgoingSystemCmd {
    private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

    public Guid SourceTemplateGuid { get; set; }
    public Guid TargetTemplateGuid { get; set; }
    public Guid ReferenceGuid { get; set; }

    public override void Begin() {

    }

    /// <summary>
    /// Non-FRVAL sentences and unknown FRVAL names are ignored. A value that fails to parse as a
    /// Guid is logged, and the property keeps its prior value, which is Guid.Empty if it was never
    /// set.
    /// </summary>
    protected override void DoProcessSentence(Sentence sentence) {
      if (FRVAL.IsFRVAL(sentence)) {
        try {
          FRVAL frval = new FRVAL(sentence);
          if (frval.IsName("SourceTemplateGuid")) {
            SourceTemplateGuid = new Guid((string)FRVAL.ToValue(frval.Value, typeof(string)));
          } else if (frval.IsName("TargetTemplateGuid")) {
            TargetTemplateGuid = new Guid((string)FRVAL.ToValue(frval.Value, typeof(string)));
          } else if(frval.IsName("ReferenceGuid")){
            ReferenceGuid = new Guid((string)FRVAL.ToValue(frval.Value, typeof(string)));
          }
        } catch (Exception e) {
          m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}",
            e.Message == null ? "" : e.Message);
        }
      }
    }

    public override void Commit() {
      WelmeRel.Online.Templating.TemplateManager manager = new WelmeRel.Online.Templating.TemplateManager();

      bool remove = false;
      List<PartialTemplateMergeInfo> merges = new List<PartialTemplateMergeInfo>(manager.GetPartialTemplateMergesByTargetTemplate(TargetTemplateGuid));
      List<PartialTemplateMergeInfo> sourceTemplateMerges = merges.FindAll(
        delegate(PartialTemplateMergeInfo partialTemplateMerge) {
          return partialTemplateMerge.PartialTemplateGuid == SourceTemplateGuid;
        }
      );

      // For example, two merges of the source into the target leave the children in place, while a
      // single merge with an empty ReferenceGuid, or no merge at all, triggers removal.
      if (sourceTemplateMerges.Count == 0 ||                                                       // Can't find SourceTemplateGuid
         (sourceTemplateMerges.Count == 1 && sourceTemplateMerges[0].ReferenceGuid == Guid.Empty)  // If there is only one merge and it has no reference
      ) {
        remove = true;
      }

      if (remove) {
        // Both templates must exist. A missing one throws before anything is removed, and
        // base.Commit is then skipped.
        TemplateBag sourceTemplate = manager.GetTemplateByGuid(SourceTemplateGuid);
        if (sourceTemplate == null) {
          throw new Exception(String.Format("Template {0} was not found", SourceTemplateGuid));
        }

        TemplateBag targetTemplate = manager.GetTemplateByGuid(TargetTemplateGuid);
        if (targetTemplate == null) {
          throw new Exception(String.Format("Template {0} was not found", TargetTemplateGuid));
        }

        manager.RemoveTemplateChildren(SourceTemplateGuid, TargetTemplateGuid, ReferenceGuid);        
      }

      // Reached both after a removal and when no removal was needed.
      base.Commit();
    }

    public override void Rollback() {
      
    }

    public override string Name {
      get { return "_CleanupPartialTemplate"; }
    }

    public override string Namespace {
      get { return "WelmeRel"; }
    }

    public override QueueExecuteMode QueueExecuteMode {
      get {
        return QueueExecuteMode.ForceSync;
      }
    }

    public override bool RequiresAck {
      get {
        return false;
      }
    }


  }
}
