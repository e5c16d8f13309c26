/*
 * Builds the outgoing _RemovePartialTemplate command from a source object, a target object and a
 * reference GUID. The constructor appends five named FRVAL sentences in a fixed order: source ID,
 * source type, target ID, target type, then reference.
 */
using System;
using Privitix.Nmea;
using Privitix.Message;

namespace WelmeRel.Online.Command.Templating {
  /// <summary>
  /// Builder class for the _RemovePartialTemplate command.
  /// </summary>
  public class RemovePartialTemplateCmdBuilder : FRCMD {


    /// <summary>
    /// The parameter names here must match those parsed in
    /// RemovePartialTemplateCmdExe.DoProcessSentence.
    /// </summary>
    public RemovePartialTemplateCmdBuilder(int iSourceObjectID, String strSourceObjectType, int iTargetObjectID, String strTargetObjectType, 
      Guid referenceGuid)
      : base(null, "_RemovePartialTemplate", ParameterType.Nmea) {

      // Add parameters
      FRVAL frval = new FRVAL("SourceObjectID", iSourceObjectID);
      // Each value becomes a sentence at once, so reusing the frval variable later leaves earlier
      // sentences unchanged.
      base.AddSentence(frval.ToSentence());

      frval = new FRVAL("SourceObjectType", strSourceObjectType);
      base.AddSentence(frval.ToSentence());

      frval = new FRVAL("TargetObjectID", iTargetObjectID);
      base.AddSentence(frval.ToSentence());

      frval = new FRVAL("TargetObjectType", strTargetObjectType);
      base.AddSentence(frval.ToSentence());

      // The GUID is sent as text, like the GUIDs in CleanupPartialTemplateCmdBuilder.
      frval = new FRVAL("ReferenceGuid", referenceGuid.ToString());
      base.AddSentence(frval.ToSentence());
      
    }


  }



}
