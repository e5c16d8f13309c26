/*
 * A notifier that writes templated text into a user attribute column. The start and end values are
 * templates that are resolved against the notification context before being written. Notify and
 * NotifyPending write the resolved start text, and NotifyEnd writes the resolved end text. Key
 * follows Header, lowercased and without spaces. When the event is updated, the attribute is
 * removed for its users rather than set.
 */
using Privitix.Directory;
using Privitix.Localization;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Text;
using WelmeRel.Online.Notification;
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.UserAttribute
{
  [Loadable(Description = "User attribute column icon notifier", Installable = true)]
  public class UserAttributeColumnTextNotifier : UserAttributeNotifier
  {
    public UserAttributeColumnTextNotifier()
    {
      this.Type = "ColumnText";
    }

    public override List<TemplateVariable> VariableDependencies
    {
      get
      {
        // Template variables used in either the start or the end text count as dependencies.
        return this.ParseVariableDependencies(new string[2]
        {
          this.StartValue,
          this.EndValue
        });
      }
    }

    public override string Header
    {
      get
      {
        return base.Header;
      }
      set
      {
        base.Header = value;
        // For example, "Driver Name" becomes the key "drivername".
        base.Key = value.Replace(" ", "").ToLower();
      }
    }

    public override string NotifierTypeName
    {
      get
      {
        return "NOTIFIER_TYPE_NAME_USER_ATTRIBUTE_COLUMN_TEXT";
      }
    }

    public override string VirtualASCXFilePath
    {
      get
      {
        return "~/WebControls/Notifiers/UserAttributeColumnTextNotifierControl.ascx";
      }
    }

    public override void Notify(NotificationContext context)
    {
      this.SetUserAttribute(context.UserID, this.Key, this.ResolveText(context, this.StartValue), context);
    }

    public override WelmeRel.Online.Notification.NotifyMode NotifyPending(NotificationContext context)
    {
      this.SetUserAttribute(context.UserID, this.Key, this.ResolveText(context, this.StartValue), context);
      // The attribute is written before the base decides the pending result.
      return base.NotifyPending(context);
    }

    public override void NotifyEnd(NotificationContext context)
    {
      this.SetUserAttribute(context.UserID, this.Key, this.ResolveText(context, this.EndValue), context);
    }

    protected virtual string ResolveText(NotificationContext context, string strTemplate)
    {
      // When the context or its resolver is null, the result stays empty and an empty string is
      // written as the attribute.
      string empty = string.Empty;
      if (context != null && context.TemplateResolver != null)
      {
        LocalizedTemplateParser localizedTemplateParser = new LocalizedTemplateParser();
        try
        {
          // The resolver is attached only for this parse and is detached in finally, whether or
          // not Parse throws.
          localizedTemplateParser.ResolveVariable += new TemplateParser.ResolveVariableHandle(context.TemplateResolver.Resolve);
          // The template is parsed using the locale of the current session.
          empty = localizedTemplateParser.Parse(strTemplate, Session.CurrentSession.Locale);
        }
        finally
        {
          localizedTemplateParser.ResolveVariable -= new TemplateParser.ResolveVariableHandle(context.TemplateResolver.Resolve);
        }
      }
      return empty;
    }

    public override void OnNew(WelmeRel.Online.Event.EventExpressionEvaluator evaluator)
    {
    }

    public override void OnUpdated(WelmeRel.Online.Event.EventExpressionEvaluator evaluator)
    {
      // Unlike the base, this removes the attribute for every matched user instead of choosing
      // between the start and end values.
      List<int> userIds = this.GetUserIDs(evaluator);
      this.ClearAttributes(userIds);
    }

    public override void ExportObjectDataXML(TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
    {
      base.ExportObjectDataXML(writer, context);
    }

    public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
    {
      base.ImportObjectDataXML(node, context);
    }
  }
}
