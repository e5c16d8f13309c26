/*
 * Six web user controls each edit one kind of event expression through IEventExpressionControl.
 * FromEventExpression casts the stored expression to its own subtype and fills the controls from
 * it. ToEventExpression loads the existing expression when the ID is positive, or starts a new
 * one, then overwrites its properties from the current selections. The message-field controls read
 * the field list once, cache it for the life of the control instance, filter it by the default
 * namespace and value type, and sort it by localized name. Page_Load localizes fixed list items by
 * position, and changing the selected field raises OnIsDirty.
 */
namespace WelmeRel.WebControls.EventExpressions
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Data;
  using System.Globalization;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.WebControls.WebParts;
  using Privitix.Localization;
  using Privitix.Message;
  using WelmeRel.Online.Accumulator;
  using WelmeRel.Online.Directory;
  using WelmeRel.Online.Event;
  using WelmeRel.Online.Geofence;

  /// <summary>
  /// Edits a comparison of a numeric message field against a constant, shown in the user's
  /// measurement unit.
  /// </summary>
  public class AnalogMessageExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListMessageFields;
    protected DropDownList DropDownListRelOp;
    protected TextBox TextBoxCompareValue;
    protected Label LabelUnitName;

    public event EventHandler OnIsDirty;

    /// <summary>
    /// Filled on the first read of SourceMessageFields and reused for the rest of this control
    /// instance.
    /// </summary>
    List<MessageField> m_ListMessageFieldSource = null;

    #region Overrides

    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);

      // Items are addressed by position, so the markup must hold these six operators in this
      // order. Their values are left alone and must stay RelationalOperator names, because
      // ToEventExpression parses them with Enum.Parse.
      this.DropDownListRelOp.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_EQUAL"];
      this.DropDownListRelOp.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_NOT_EQUAL"];
      this.DropDownListRelOp.Items[2].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_GREATER"];
      this.DropDownListRelOp.Items[3].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_GREATER_OR_EQUAL"];
      this.DropDownListRelOp.Items[4].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_LESS"];
      this.DropDownListRelOp.Items[5].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_LESS_OR_EQUAL"];
    }

#endregion

    #region Protected

    protected List<MessageField> SourceMessageFields
    {
      get
      {
        if (m_ListMessageFieldSource == null)
        {
          var ns = MessageNamespace.GetDefaultNamespace();
          var fields = new List<MessageField>(new MessageFieldReader().LoadAll());
          // Keeps only double-typed fields of the default namespace. Accumulator fields are still
          // in this local list so they can be filtered separately below.
          fields.RemoveAll(mf => mf.FieldType != typeof(double) || mf.NamespaceId != ns.ID);
          // Non-accumulator fields are taken as they are. Accumulator fields are added only as
          // AccumulatorTypeReader.FilterAccumulatorFieldsByApp returns them for the current
          // application.
          m_ListMessageFieldSource = fields.FindAll(m => m.Kind != "accumulator");
          m_ListMessageFieldSource.AddRange(AccumulatorTypeReader.FilterAccumulatorFieldsByApp(fields, WebContext.Application.ID));
          // Sorts by localized display name with string.CompareTo, which compares under the
          // current culture. The same NameLocaleKey supplies the item text in
          // BindDropDownMessageField.
          m_ListMessageFieldSource.Sort((a, b) => WebContext.Locale.Lang["GenericComponents"].Server[a.NameLocaleKey].CompareTo(WebContext.Locale.Lang["GenericComponents"].Server[b.NameLocaleKey]));
        }
        return m_ListMessageFieldSource;
      }
    }

    /// <summary>
    /// Rebuilds the list and marks the item whose ID equals iSelectedID. When no item matches, the
    /// DropDownList treats its first item as selected.
    /// </summary>
    protected void BindDropDownMessageField(int iSelectedID)
    {
      this.DropDownListMessageFields.Items.Clear();

      foreach (var mf in this.SourceMessageFields)
      {
        ListItem li = null;

        // Handle accumulator differently
        if (mf.Kind == "accumulator")
        {
          // The localized "Accumulator" word is appended so that an accumulator can be told apart
          // from a plain field with the same name.
          li = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[mf.NameLocaleKey] + " " + WebContext.Locale.Lang["GenericComponents"].Server["Accumulator"], mf.ID.ToString());
        }
        else
        {
          li = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[mf.NameLocaleKey], mf.ID.ToString());
        }

        li.Selected = iSelectedID == mf.ID;
        DropDownListMessageFields.Items.Add(li);
      }
    }

    /// <summary>
    /// Runs on postback after the user picks another field. It refreshes the unit label before
    /// telling listeners that the expression changed.
    /// </summary>
    protected void DropDownListMessageFields_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.m_SetUnit();

      if (this.OnIsDirty != null)
        this.OnIsDirty(this, new EventArgs());
    }

    private void m_SetUnit()
    {
      var unitname = string.Empty;

      // Only fields with a measurement conversion show a unit. Convert is called with 0 just to
      // learn the target unit, whose symbol is then localized through the Units module.
      if (this.WebContext.Locale.Measurement.HasConversion(this.SelectedMessageField.LocaleKey))
      {
        var m = this.WebContext.Locale.Measurement.Convert(this.SelectedMessageField.LocaleKey, 0);
        this.LabelUnitName.Text = WebContext.Locale.Lang["Units"].Server[m.Unit.Symbol];
      }
      else
        this.LabelUnitName.Text = string.Empty;
    }

    private MessageField SelectedMessageField
    {
      get
      {
        // Matches the string form of each ID against SelectedValue. Returns null when nothing
        // matches, for example when the list is empty.
        return this.SourceMessageFields.Find(mf => mf.ID.ToString() == this.DropDownListMessageFields.SelectedValue);
      }
    }

    /// <summary>
    /// Binding has to come first so that SelectedMessageField resolves to the stored field before
    /// its LocaleKey is used for the conversion and the unit label.
    /// </summary>
    public void FromEventExpression(EventExpression expression)
    {
      var analogEx = (AnalogMessageExpression)expression;
      this.BindDropDownMessageField(analogEx.MessageFieldID);
      this.DropDownListRelOp.SelectedIndex = this.DropDownListRelOp.Items.IndexOf(this.DropDownListRelOp.Items.FindByValue(analogEx.RelationalOperator.ToString()));
      // The stored value is converted into the user's unit and written with the invariant culture,
      // so the text uses '.' as the decimal separator, which is what ToEventExpression expects
      // when it parses.
      this.TextBoxCompareValue.Text = this.WebContext.Locale.Measurement.Convert(this.SelectedMessageField.LocaleKey, analogEx.CompareValue).Value.ToString(CultureInfo.InvariantCulture);
      this.m_SetUnit();
    }

    /// <summary>
    /// Loading by a positive ID keeps the properties this control does not edit. An ID of zero or
    /// less starts a fresh expression.
    /// </summary>
    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      var analogEx = new AnalogMessageExpression();
      if (iEventExpressionID > 0)
        analogEx.LoadByID(iEventExpressionID);

      // Parse compare value 
      var stringval = this.TextBoxCompareValue.Text.Replace(',', '.');
      // Commas become dots, so "12,5" and "12.5" both parse to 12.5. Text that is not a number
      // makes double.Parse throw.
      var convertedval = double.Parse(stringval, CultureInfo.InvariantCulture);
      // InverseConvert turns the value typed in the user's unit back into the stored unit,
      // reversing the conversion used for display.
      var si = this.WebContext.Locale.Measurement.InverseConvert(this.SelectedMessageField.LocaleKey, convertedval).Value;
      analogEx.CompareValue = si;

      // Parse operator
      analogEx.RelationalOperator = (RelationalOperator)Enum.Parse(typeof(RelationalOperator), (this.DropDownListRelOp.SelectedValue));

      // Parse message field
      int messageFieldID = 0;
      // If SelectedValue is not an integer, the MessageFieldID that was loaded, or the default, is
      // kept.
      if (int.TryParse(this.DropDownListMessageFields.SelectedValue, out messageFieldID))
        analogEx.MessageFieldID = messageFieldID;

      return analogEx;
    }

    #endregion
  }

  /// <summary>
  /// Edits a rule on how fast a numeric field changes per time or per distance, compared against a
  /// constant with a minimum change threshold.
  /// </summary>
  public class DerivateMessageExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListMessageFields;
    protected DropDownList DropDownListDenominator;
    protected DropDownList DropDownListRelOp;
    protected TextBox TextBoxCompareValue;
    protected Label LabelUnit;
    protected TextBox TextBoxDeltaThreshold;
    protected Label LabelThreadshold;

    public event EventHandler OnIsDirty;

    List<MessageField> m_ListMessageFieldSource = null;

    #region Overrides

    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);

      this.LabelThreadshold.Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DERIVATE_DELTAMIN"];

      // Items are addressed by position, and their values must be RelationalOperator names for
      // Enum.Parse in ToEventExpression.
      this.DropDownListRelOp.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DERIVATE_DDL_MORE_THAN"];
      this.DropDownListRelOp.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DERIVATE_DDL_LESS_THAN"];

      // Values must be DeltaExpressionDenominator names. m_SetUnitLabel also treats position 0 as
      // time and any other position as distance.
      this.DropDownListDenominator.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DERIVATE_DDL_CHANGETIME"];
      this.DropDownListDenominator.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DERIVATE_DDL_CHANGEDISTANCE"];
      
    }

    #endregion

    #region ToEventExpression

    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      var expression = new DerivateMessageExpression();

      if (iEventExpressionID > 0)
        expression.LoadByID(iEventExpressionID);

      // int.Parse throws when no field is selected, for example when the list is empty.
      expression.MessageFieldID = int.Parse(this.DropDownListMessageFields.SelectedValue);
      expression.RelationalOperator = (RelationalOperator)Enum.Parse(typeof(RelationalOperator), (this.DropDownListRelOp.SelectedValue));
      expression.Denominator = (DeltaExpressionDenominator)Enum.Parse(typeof(DeltaExpressionDenominator), (this.DropDownListDenominator.SelectedValue));
      // The compare value and the threshold are stored as typed, with commas turned into dots and
      // no measurement conversion, unlike the analog control.
      expression.CompareValue = double.Parse(this.TextBoxCompareValue.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
      
      expression.MinDeltaY = double.Parse(this.TextBoxDeltaThreshold.Text.Replace(',', '.'), CultureInfo.InvariantCulture);
      return expression;
    }

    public void FromEventExpression(EventExpression ex)
    {
      var dex = (DerivateMessageExpression)ex;

      this.DropDownListRelOp.SelectedIndex = this.DropDownListRelOp.Items.IndexOf(this.DropDownListRelOp.Items.FindByValue(dex.RelationalOperator.ToString()));
      // The denominator is set before binding so that the unit label built during binding uses the
      // stored denominator.
      this.DropDownListDenominator.SelectedIndex = this.DropDownListDenominator.Items.IndexOf(this.DropDownListDenominator.Items.FindByValue(dex.Denominator.ToString()));
      this.BindDropDownMessageField(dex.MessageFieldID);

      this.TextBoxCompareValue.Text = dex.CompareValue.ToString(CultureInfo.InvariantCulture);
      this.TextBoxDeltaThreshold.Text = dex.MinDeltaY.ToString(CultureInfo.InvariantCulture);
    } 

    #endregion

    #region Protected

    protected List<MessageField> SourceMessageFields
    {
      get
      {
        if (m_ListMessageFieldSource == null)
        {
          var ns = MessageNamespace.GetDefaultNamespace();
          var mfReader = new MessageFieldReader();
          m_ListMessageFieldSource = new List<MessageField>(mfReader.LoadAll());
          // Keeps double-typed fields of the default namespace. Accumulator fields stay in the
          // list without any per-application filtering.
          m_ListMessageFieldSource.RemoveAll(mf => mf.NamespaceId != ns.ID || mf.FieldType != typeof(double));
          // Sorted by the localized text of LocaleKey, the same key used for the item text.
          m_ListMessageFieldSource.Sort((a, b) => WebContext.Locale.Lang["GenericComponents"].Server[a.LocaleKey].CompareTo(WebContext.Locale.Lang["GenericComponents"].Server[b.LocaleKey]));
        }

        return m_ListMessageFieldSource;
      }
    }

    protected void BindDropDownMessageField(int iSelectedID)
    {
      this.DropDownListMessageFields.Items.Clear();

      // Stays null when no field matches iSelectedID.
      MessageField? mfSelected = null;

      foreach (var mf in this.SourceMessageFields)
      {
        ListItem li = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[mf.LocaleKey], mf.ID.ToString());

        if (iSelectedID == mf.ID)
        {
          mfSelected = mf;
          li.Selected = iSelectedID == mf.ID;
        }

        DropDownListMessageFields.Items.Add(li);
      }

      // When nothing matched, such as a new expression with ID 0, the unit shown is that of the
      // first field, which the list selects by default. This index needs at least one field in the
      // list.
      if (mfSelected == null)
        m_SetUnitLabel(this.SourceMessageFields[0]);
      else if (mfSelected != null) 
      {
        m_SetUnitLabel((MessageField)mfSelected);
      }
    }

    protected void DropDownListMessageFields_SelectedIndexChanged(object sender, EventArgs e)
    {
      var selected = this.SourceMessageFields.Find(mf => mf.ID.ToString() == this.DropDownListMessageFields.SelectedValue);
      this.m_SetUnitLabel(selected);

      if (this.OnIsDirty != null)
        this.OnIsDirty(this, new EventArgs());
    }

    /// <summary>
    /// Appends a suffix chosen by denominator position: index 0 gives "/sec", any other index gives
    /// "/meter", so a UnitName of "V" at index 1 shows "V/meter". In this class it is called only
    /// from binding and from a change of field.
    /// </summary>
    private void m_SetUnitLabel(MessageField mfSelected)
    {
      string unit = this.DropDownListDenominator.SelectedIndex == 0 ? "/sec" : "/meter";
      this.LabelUnit.Text = mfSelected.UnitName + unit;
    }



    #endregion

  }


  /// <summary>
  /// Represents control for creating a digital expression.
  /// </summary>
  public class DigitalMessageExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListMessageFields;
    protected DropDownList DropDownListRelOp;
    /// <summary>
    /// Its two items are relabelled for each field by m_TranslateBooleanOperator, and their values
    /// must be "True" and "False".
    /// </summary>
    protected DropDownList DropDownListValue;

    public event EventHandler OnIsDirty;

    List<MessageField> m_ListMessageFieldSource = null;

    #region Overrides

    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);

      this.DropDownListRelOp.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DIGITAL_DDL_OP_EQUAL"];
      this.DropDownListRelOp.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_DIGITAL_DDL_OP_NOT_EQUAL"];
    }

    #endregion

    #region Protected

    protected List<MessageField> SourceMessageFields
    {
      get
      {
        if (m_ListMessageFieldSource == null)
        {
          var ns = MessageNamespace.GetDefaultNamespace();
          var mfReader = new MessageFieldReader();
          m_ListMessageFieldSource = new List<MessageField>(mfReader.LoadAll());
          // Only Boolean fields of the default namespace are offered.
          m_ListMessageFieldSource.RemoveAll(mf => mf.NamespaceId != ns.ID || mf.FieldType != typeof(Boolean));
          m_ListMessageFieldSource.Sort((a, b) => WebContext.Locale.Lang["GenericComponents"].Server[a.LocaleKey].CompareTo(WebContext.Locale.Lang["GenericComponents"].Server[b.LocaleKey]));
        }

        return m_ListMessageFieldSource;
      }
    }

    protected void BindDropDownMessageField(int iSelectedID)
    {
      this.DropDownListMessageFields.Items.Clear();

      foreach (MessageField item in this.SourceMessageFields)
      {
        ListItem li = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[item.LocaleKey], item.ID.ToString());
        li.Selected = iSelectedID == item.ID;
        this.DropDownListMessageFields.Items.Add(li);
      }

      // Relabels the true and false items for the field now selected. Because SelectedField parses
      // SelectedValue, binding needs at least one Boolean field.
      this.m_TranslateBooleanOperator(this.SelectedField);
    }

    protected void DropDownListMessageFields_SelectedIndexChanged(object sender, EventArgs e)
    {
      this.m_TranslateBooleanOperator(this.SelectedField);

      if (this.OnIsDirty != null)
        this.OnIsDirty(this, new EventArgs());
    }

    #endregion

    #region Private

    /// <summary>
    /// Parses SelectedValue, which is the first item when none was marked. It throws when the list
    /// is empty.
    /// </summary>
    protected MessageField SelectedField
    {
      get
      {
        return this.m_FindMessageField(int.Parse(this.DropDownListMessageFields.SelectedValue));
      }
    }

    MessageField m_FindMessageField(int iMessageFieldID)
    {
      return this.SourceMessageFields.Find(m => m.ID == iMessageFieldID);
    }

    /// <summary>
    /// Changes the operator between true/false for Tracker/Boolean states.
    /// </summary>
    /// <param name="mf">The Message field containing information regarding operator names.</param>
    void m_TranslateBooleanOperator(MessageField mf)
    {
      this.DropDownListValue.Items[0].Text = WebContext.Locale.Lang["GenericComponents"].Server[mf.LocaleKey + "_TRUE"]; // Eg. On, "USAR_ENGINE_TRUE"
      this.DropDownListValue.Items[1].Text = WebContext.Locale.Lang["GenericComponents"].Server[mf.LocaleKey + "_FALSE"]; // and Off, "USAR_ENGINE_FALSE"
    }

    #endregion

    #region IEventExpressionControl Members

    /// <summary>
    /// Binding comes first so the value items are relabelled for the stored field before one of
    /// them is selected.
    /// </summary>
    public void FromEventExpression(EventExpression expression)
    {
      var digExpression = (DigitalMessageExpression)expression;
      this.BindDropDownMessageField(digExpression.MessageFieldID);
      this.DropDownListRelOp.SelectedIndex = this.DropDownListRelOp.Items.IndexOf(this.DropDownListRelOp.Items.FindByValue(digExpression.RelationalOperator.ToString()));
      // bool.ToString yields "True" or "False", which must match the item values.
      this.DropDownListValue.SelectedIndex = this.DropDownListValue.Items.IndexOf(this.DropDownListValue.Items.FindByValue(digExpression.CompareValue.ToString()));
    }

    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      var ex = new DigitalMessageExpression();

      if (iEventExpressionID > 0)
        ex.LoadByID(iEventExpressionID);

      // Only the exact value "True" gives true.
      ex.CompareValue = this.DropDownListValue.SelectedValue == "True" ? true : false;
      // "EQUAL" maps to EQUAL, and any other selected value maps to NOT_EQUAL.
      ex.RelationalOperator = this.DropDownListRelOp.SelectedValue == "EQUAL" ? RelationalOperator.EQUAL : RelationalOperator.NOT_EQUAL;
      ex.MessageFieldID = int.Parse(this.DropDownListMessageFields.SelectedValue);

      return ex;
    }

    #endregion
  }

  /// <summary>
  /// Edits a rule that fires when a unit enters or leaves an area tagged with one of the current
  /// application's geofence tags.
  /// </summary>
  public class GeofenceExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListGeofenceTag;
    protected DropDownList DropDownListGeofenceAction;
    protected Label LabelMessage;

    public event EventHandler OnIsDirty;

    List<GeofenceTag> m_ListTagSource = null;
    Privitix.Localization.Language.Module m_Lang = null;

    #region Overrides

    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);

      // Clears any earlier message on each load. FromEventExpression sets it again when the
      // application has no tags.
      this.LabelMessage.Text = string.Empty;
      this.DropDownListGeofenceAction.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_GEOFENCE_ENTER"];
      this.DropDownListGeofenceAction.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_GEOFENCE_EXIT"];
    }

    #endregion

    #region ToEventExpression

    /// <summary>
    /// Returns null when the application has no geofence tags, so callers must handle a null
    /// expression.
    /// </summary>
    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      GeofenceEventExpression ex = null;

      if (this.IsExpressionReady)
      {
        ex = new GeofenceEventExpression();

        if (iEventExpressionID > 0)
          ex.LoadByID(iEventExpressionID);

        int iGeofenceTagID = 0;
        int iAction = 0;
        // A value that fails to parse leaves the loaded or default property unchanged.
        if (int.TryParse(this.DropDownListGeofenceTag.SelectedValue, out iGeofenceTagID))
          ex.GeofenceTagID = iGeofenceTagID;

        // Action items carry the integer value of a GeofenceAction member, and the parsed number
        // is cast straight to the enum.
        if (int.TryParse(this.DropDownListGeofenceAction.SelectedValue, out iAction))
          ex.Action = (GeofenceAction)iAction;

      }

      return ex;
    }

    #endregion

    #region From Event Expression
    public void FromEventExpression(EventExpression expression)
    {
      // With no tags the lists are disabled and show only the placeholder item.
      if (!this.IsExpressionReady)
      {
        this.DropDownListGeofenceAction.Enabled = false;
        this.DropDownListGeofenceTag.Enabled = false;
      }
      else
      {
        this.DropDownListGeofenceAction.Enabled = true;
        this.DropDownListGeofenceTag.Enabled = true;
      }

      var fenceExpression = (GeofenceEventExpression)expression;

      this.BindDropDownListTag(fenceExpression.GeofenceTagID);
      // Matches the action item by the integer string of the stored enum value.
      this.DropDownListGeofenceAction.SelectedIndex = this.DropDownListGeofenceAction.Items.IndexOf(this.DropDownListGeofenceAction.Items.FindByValue(((int)fenceExpression.Action).ToString()));
      
      if (!this.IsExpressionReady) 
      {
        this.LabelMessage.Text = this.Lang.Server["CC_EXPRESSION_GEOFENCE_NO_GEOFENCE_GROUP"];
        this.LabelMessage.ForeColor = Color.Red;
      }
    }


    #endregion

    #region Protected

    protected List<GeofenceTag> TagSource
    {
      get
      {
        if (m_ListTagSource == null)
        {
          var tagReader = new GeofenceTagReader();
          // The tags of the current application, read once and cached for this control instance.
          m_ListTagSource = new List<GeofenceTag>(tagReader.GetByApplication(WebContext.Application.ID, true));
        }

        return m_ListTagSource;
      }
    }

    protected void BindDropDownListTag(int iSelectedID)
    {
      this.DropDownListGeofenceTag.Items.Clear();

      // A placeholder with value "0" keeps the list from being empty when no tags exist.
      if (this.TagSource.Count == 0)
      {
        ListItem li = new ListItem(this.Lang.Server["CC_EXPRESSION_GEOFENCE_DDL_SELECT"], "0");
        this.DropDownListGeofenceTag.Items.Add(li);
      }
      else
      {
        foreach (var gt in this.TagSource)
        {
          ListItem li = new ListItem(gt.Name, gt.ID.ToString());
          li.Selected = iSelectedID == gt.ID;
          this.DropDownListGeofenceTag.Items.Add(li);
        }
      }
    }

    #endregion

    #region Properties


    /// <summary>
    /// Gets whether the application has any geofence tags to build the expression from.
    /// </summary>
    public bool IsExpressionReady
    {
      get
      {
        return this.TagSource.Count > 0;
      }
    }

    #endregion

  }

  /// <summary>
  /// Edits a rule on how long a unit may go without activity or a valid position, with an option to
  /// invert the result.
  /// </summary>
  public class IntegrityExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListDelay;
    protected DropDownList DropDownListMethod;
    protected DropDownList DropDownListInvert;

    public event EventHandler OnIsDirty;

    #region IEventExpressionControl Members

    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      IntegrityEventExpression ex = new IntegrityEventExpression();

      if (iEventExpressionID > 0)
        ex.LoadByID(iEventExpressionID);

      // Delay items hold minutes, and MaxDelta stores seconds: "5" becomes a 5-minute TimeSpan,
      // which is 300 seconds. Text that is not an integer makes int.Parse throw.
      var ts = new TimeSpan(0, int.Parse(this.DropDownListDelay.SelectedValue), 0);
      ex.MaxDelta = ts.TotalSeconds;
      // The method is stored as the raw value of the selected item, which FromEventExpression
      // matches again by string.
      ex.Method = this.DropDownListMethod.SelectedValue;
      // bool.Parse accepts only "True" or "False", ignoring case, so the invert item values must
      // be one of these.
      ex.Invert = bool.Parse(this.DropDownListInvert.SelectedValue);

      return ex;
    }

    static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger(); 

    public void FromEventExpression(EventExpression expression)
    {
      var ex = expression as IntegrityEventExpression;

      if (ex != null)
      {
        // The labels are localized only here, and only when the expression is an
        // IntegrityEventExpression. Any other type leaves the control untouched.
        this.DropDownListMethod.Items[0].Text = this.Lang.Server["CC_EXPRESSION_INT_METHOD_DEVACTIVITY"];
        this.DropDownListMethod.Items[1].Text = this.Lang.Server["CC_EXPRESSION_INT_METHOD_VALIDPOS"];
        this.DropDownListInvert.Items[0].Text = this.Lang.Server["CC_EXPRESSION_INT_INVERT_TRUE"];
        this.DropDownListInvert.Items[1].Text = this.Lang.Server["CC_EXPRESSION_INT_INVERT_FALSE"];

        // Still using sec instead of min?
        if (ex.MaxDelta > 60)
        {
          // A MaxDelta of 300 gives 300 / 60 = 5, which selects the item whose value is "5". A
          // value of 60 or less leaves the delay selection as it was.
          foreach (ListItem li in this.DropDownListDelay.Items)
            li.Selected = (ex.MaxDelta / 60) == double.Parse(li.Value);
        }

        // Each invert item is selected or cleared by comparing its parsed boolean with the stored
        // Invert flag.
        foreach (ListItem li in this.DropDownListInvert.Items)
          li.Selected = ex.Invert == bool.Parse(li.Value);

        foreach (ListItem li in this.DropDownListMethod.Items)
          li.Selected = (ex.Method == li.Value);
      }
    }

    #endregion
  }

  /// <summary>
  /// Represents control for creating Script Event Rule.
  /// </summary>
  public class ScriptExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
  {
    #region Visual controls

    protected TextBox TextBoxScript;
    protected Button ButtonEditScript;

    /// <summary>
    /// This hidden field contains the editor context for the webscript editor.
    /// </summary>
    protected HiddenField HiddenFieldEditorContext;

    #endregion

    #region Private members

    public event EventHandler OnIsDirty;

    #endregion

    #region Overrides

    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);

      // Makes the box read-only in the browser, so its text changes only through the client-side
      // script editor.
      this.TextBoxScript.Attributes.Add("readonly", "readonly");
      this.ButtonEditScript.Text = WebContext.Locale.Lang[LanguageModuleName].Server["Edit"];
      // Opens the script editor in the parent window and passes it this button and the script type
      // name. Returning false stops the button from posting back.
      this.ButtonEditScript.OnClientClick = string.Format("window.parent.Privitix.EventRuleForm.instance.openScriptEdit(this, '{0}'); return false;", ScriptType.ToString());
    }

    /// <summary>
    /// Always Event, so the client editor is opened for event scripts.
    /// </summary>
    public Privitix.Scripting.ScriptType ScriptType { get { return Privitix.Scripting.ScriptType.Event; } }

    #endregion

    #region Events

    /// <summary>
    /// Raised on postback when the posted script text differs from the previous value.
    /// </summary>
    protected void TextBoxScript_TextChanged(object sender, EventArgs e)
    {
      if (this.OnIsDirty != null)
        this.OnIsDirty(this, new EventArgs());
    }

    /// <summary>
    /// Raised on postback when the editor context held in the hidden field has changed.
    /// </summary>
    protected void HiddenFieldEditorContext_ValueChanged(object sender, EventArgs e)
    {
      if (this.OnIsDirty != null)
        this.OnIsDirty(this, new EventArgs());
    }
    #endregion

    #region IEventExpressionControl Members

    public void FromEventExpression(EventExpression expression)
    {
      // Casts directly, so any other expression type throws.
      var scriptEx = (ScriptExpression)expression;

      this.TextBoxScript.Text = scriptEx.Script;
      this.HiddenFieldEditorContext.Value = scriptEx.EditorContext;
    }

    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      var ex = new ScriptExpression();

      if (iEventExpressionID > 0)
        ex.LoadByID(iEventExpressionID);

      // The editor context and the script are copied as posted, without validation.
      ex.EditorContext = this.HiddenFieldEditorContext.Value;
      ex.Script = this.TextBoxScript.Text;

      return ex;
    }

    #endregion
  }

}
