using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.Nmea;
using NLog;
using Privitix.Templating;
using Privitix.Templating.DAO;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Directory;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Net.Direct;
using Privitix.Reflection;

namespace WelmeRel.Online.Command.Templating {
  [LoadableAttribute(Installable = true, Description = "Removes Template Children")]
  public class RemovePartialTemplateCmdExe : SystemCmd {

    private int SourceObjectID { get; set; }
    private string SourceObjectType { get; set;  }
    private int TargetObjectID { get; set; }
    private string TargetObjectType { get; set; }
    private Guid ReferenceGuid { get; set; }

    private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

    public override void Begin() {

    }

    /// <summary>
    /// A failed Int32.Parse is logged and the ID stays 0, so the template lookup in Commit is done
    /// with object ID 0.
    /// </summary>
    protected override void DoProcessSentence(Sentence sentence) {
      if (FRVAL.IsFRVAL(sentence)) {
        try {
          FRVAL frval = new FRVAL(sentence);
          if (frval.IsName("SourceObjectID")) {
            SourceObjectID = Int32.Parse(frval.Value);
          } else if (frval.IsName("SourceObjectType")) {
            SourceObjectType = frval.Value;
          } else if (frval.IsName("TargetObjectID")) {
            TargetObjectID = Int32.Parse(frval.Value);
          } else if (frval.IsName("TargetObjectType")) {
            TargetObjectType = frval.Value;
          } else if (frval.IsName("ReferenceGuid")) {
            ReferenceGuid = new Guid((string)FRVAL.ToValue(frval.Value, typeof(string)));
          }
          
        } catch (Exception e) {
          m_nlog.Error("Could not parse FRVAL from sentence. Error message: {0}",
            e.Message == null ? "" : e.Message);
        }
      }
    }

    public override void Commit() {
      TemplateManager manager = new TemplateManager();
      TemplateBag sourceTemplate = null;
      TemplateBag targetTemplate = null;
      
      // Both lookups and the merge removal run in one transaction, so the merge is only removed if
      // the whole block succeeds.
      using (AutoTransaction trans = new AutoTransaction()) {
        sourceTemplate = manager.GetTemplateByObject(SourceObjectID, SourceObjectType);
        targetTemplate = manager.GetTemplateByObject(TargetObjectID, TargetObjectType);

        PartialTemplateMergeWriterDAO dao = new PartialTemplateMergeWriterDAO();
        dao.RemoveMerge(targetTemplate, sourceTemplate, ReferenceGuid);
        trans.Commit();
      }

      // When the user deletes a site with child subscriptions, all children created in fieldtracker must be deleted
      // once the last instance of the site is removed.
      // The templating is done by the device for GPRS users, but by the _server_ for fieldtrack users.
      // To control the deletion from the server, a new command is sent with the route the other way around - to the server.

      // Solution: There is a 'special' device that is used to execute something on the _server_. The commands are sent
      // to this device and its owner, and the command will be received by the fieldtracker.

      // Check if this is the last instance of the site, and if so, delete all child subscriptions
      if (sourceTemplate != null && targetTemplate != null) {
        bool remove = false;
        List<PartialTemplateMergeInfo> merges = new List<PartialTemplateMergeInfo>(manager.GetPartialTemplateMergesByTargetTemplate(targetTemplate.TemplateGuid));
        List<PartialTemplateMergeInfo> sourceTemplateMerges = merges.FindAll(
          delegate(PartialTemplateMergeInfo partialTemplateMerge) {
            return partialTemplateMerge.PartialTemplateGuid == sourceTemplate.TemplateGuid;
          }
        );

        if (sourceTemplateMerges.Count == 0 ||                                                       // Can't find SourceTemplateGuid
           (sourceTemplateMerges.Count == 1 && sourceTemplateMerges[0].ReferenceGuid == Guid.Empty)  // If there is only one merge and it has no reference
        ) {
          remove = true;
        } 

        // The cleanup is routed through the special command device belonging to the command user,
        // so that it executes on the server side as a _CleanupPartialTemplate.
        if (remove) {
          GateUser user = new GateUser();
          user.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);
          WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
          device.LoadByNameAndOwner("_CMDDEVICE", user);

          WelmeRelClientDirect client = new WelmeRelClientDirect();
          // The connection is made as the current session user. If CmdToServer throws, Disconnect
          // is skipped.
          client.Connect(Session.CurrentSession.User as GateUser);
          client.CmdToServer(new CleanupPartialTemplateCmdBuilder(new ROUTE("device", device.ID.ToString(), "direct"), sourceTemplate.TemplateGuid, targetTemplate.TemplateGuid, ReferenceGuid));
          client.Disconnect();
        }

      }
      
      base.Commit();
    }

    public override void Rollback() {
      
    }

    public override string Name {
      get { return "_RemovePartialTemplate"; }
    }

    public override string Namespace {
      get { return "WelmeRel"; }
    }

  }



}
