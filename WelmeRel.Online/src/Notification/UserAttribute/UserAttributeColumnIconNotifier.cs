/*
 * A notifier that shows a user attribute as an icon column. It fixes Type to "ColumnIcon", derives
 * Key from Header, and reports no template variable dependencies. The attribute writing and the
 * XML import and export come from UserAttributeNotifier.
 */
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Text;
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.UserAttribute
{
  [Loadable(Description = "User attribute column icon notifier", Installable = true)]
  public class UserAttributeColumnIconNotifier : UserAttributeNotifier
  {
    public UserAttributeColumnIconNotifier()
    {
      this.Type = "ColumnIcon";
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
        // The key is the header with spaces removed and lowercased, so "Low Fuel" gives "lowfuel";
        // a null header throws at Replace.
        base.Key = value.Replace(" ", "").ToLower();
      }
    }

    public override string NotifierTypeName
    {
      get
      {
        return "NOTIFIER_TYPE_NAME_USER_ATTRIBUTE_COLUMN_ICON";
      }
    }

    public override string VirtualASCXFilePath
    {
      get
      {
        return "~/WebControls/Notifiers/UserAttributeColumnIconNotifierControl.ascx";
      }
    }

    public override List<TemplateVariable> VariableDependencies
    {
      get
      {
        // Returns a new empty list on each call, because icon values are not parsed as templates.
        return new List<TemplateVariable>();
      }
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
