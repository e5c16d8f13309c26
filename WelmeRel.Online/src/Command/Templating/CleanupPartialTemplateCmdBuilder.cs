/*
 * Builds the outgoing _CleanupPartialTemplate command. It sets the route, then appends one FRVAL
 * sentence per Guid under the names SourceTemplateGuid, TargetTemplateGuid and ReferenceGuid,
 * which CleanupPartialTemplateCmdExe matches by name when it reads the command.
 */
using System;
using Privitix.Nmea;
using Privitix.Message;

namespace WelmeRel.Online.Command.Templating {
  /// <summary>
  /// Builder class for the _CleanupPartialTemplate command.
  /// </summary>
  public class CleanupPartialTemplateCmdBuilder : FRCMD {

    public CleanupPartialTemplateCmdBuilder(ROUTE route, Guid sourceTemplateGuid, Guid targetTemplateGuid, Guid referenceGuid)
      : base(null, "_CleanupPartialTemplate", ParameterType.Nmea) {
      SetRoute(route);

      // Add parameters
      FRVAL frval = new FRVAL("SourceTemplateGuid", sourceTemplateGuid.ToString());
      base.AddSentence(frval.ToSentence());

      frval = new FRVAL("TargetTemplateGuid", targetTemplateGuid.ToString());
      base.AddSentence(frval.ToSentence());

      frval = new FRVAL("ReferenceGuid", referenceGuid.ToString());
      base.AddSentence(frval.ToSentence());
    }
  }
}
