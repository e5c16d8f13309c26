/*
 * Edits a string comparison expression: a message field, a relational operator and a compare text.
 * FromEventExpression fills the three inputs from a stored StringCompareExpression, and
 * ToEventExpression reads them back into one. The field list is built once per control instance
 * from every message field, filtered and sorted by localized name. Page_Load only relabels the
 * operator items in the current language. Changing the field selection raises OnIsDirty.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privitix.Message;
using WelmeRel.Online.Event;
using Privitix.Web.UI;

namespace WelmeRel.WebControls.EventExpressions
{
  public class StringCompareExpressionControl : UserControlBase, IEventExpressionControl
  {
    protected DropDownList DropDownListMessageFields;
    protected DropDownList DropDownListRelOp;
    protected TextBox TextBoxCompareValue;

    private List<MessageField> m_ListMessageFieldSource = null;
    
    protected override void Page_Load(object sender, EventArgs e)
    {
      base.Page_Load(sender, e);
      
      // Items are addressed by position, so the markup needs at least six operator items in this
      // order. Only the text changes; the values stay as they are for Enum.Parse in
      // ToEventExpression.
      DropDownListRelOp.Items[0].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_EQUAL"];
      DropDownListRelOp.Items[1].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_NOT_EQUAL"];
      DropDownListRelOp.Items[2].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_GREATER"];
      DropDownListRelOp.Items[3].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_GREATER_OR_EQUAL"];
      DropDownListRelOp.Items[4].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_LESS"];
      DropDownListRelOp.Items[5].Text = WebContext.Locale.Lang[LanguageModuleName].Server["CC_EXPRESSION_ANALOG_DDL_OP_LESS_OR_EQUAL"];
    }
    
    protected List<MessageField> SourceMessageFields
    {
      get
      {
        if (m_ListMessageFieldSource == null)
        {          
          MessageNamespace ns = MessageNamespace.GetDefaultNamespace();
          MessageFieldReader r = new MessageFieldReader();
          m_ListMessageFieldSource = new List<MessageField>(r.LoadAll());
          
          // Keeps only string-typed fields in the default namespace. A field of type int, or one
          // from another namespace, is dropped.
          m_ListMessageFieldSource.RemoveAll(mf => mf.NamespaceId != ns.ID || (mf.FieldType != typeof(string)));
          
          // Sorts by the same localized text that BindDropDownMessageField shows as item labels,
          // so the list reads alphabetically in the current language.
          m_ListMessageFieldSource.Sort(delegate(MessageField a, MessageField b) { return WebContext.Locale.Lang["GenericComponents"].Server[a.LocaleKey].CompareTo(WebContext.Locale.Lang["GenericComponents"].Server[b.LocaleKey]); });
        }
        return m_ListMessageFieldSource;
      }
    }
    
    protected void BindDropDownMessageField(int iSelectedID)
    {     
      DropDownListMessageFields.Items.Clear();
      foreach (MessageField messageField in SourceMessageFields)
      {        
        ListItem item = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[messageField.LocaleKey], messageField.ID.ToString());
        // If no field has iSelectedID, for example 0, no item is marked selected.
        item.Selected = iSelectedID == messageField.ID;
        DropDownListMessageFields.Items.Add(item);
      }
    }
      
    
    protected void DropDownListMessageFields_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (OnIsDirty != null)
        OnIsDirty(this, new EventArgs());
    }
    #region IEventExpressionControl Members

    public event EventHandler OnIsDirty;

    public void FromEventExpression(EventExpression expression)
    {      
      // Throws InvalidCastException for any other EventExpression type.
      StringCompareExpression se = (StringCompareExpression)expression;
      
      BindDropDownMessageField(se.MessageFieldID);
      // When no item has that value, FindByValue returns null and IndexOf yields -1, which clears
      // the selection.
      DropDownListRelOp.SelectedIndex = DropDownListRelOp.Items.IndexOf(DropDownListRelOp.Items.FindByValue(se.RelationalOperator.ToString()));            
      TextBoxCompareValue.Text = se.CompareString;
    }

    public EventExpression ToEventExpression(int iEventExpressionID)
    {
      StringCompareExpression expression = new StringCompareExpression();
      // A nonzero ID loads the stored record first, so its properties not set below keep their
      // saved values. An ID of 0 builds a new expression.
      if (iEventExpressionID != 0)
        expression.LoadByID(iEventExpressionID);

      expression.CompareString = TextBoxCompareValue.Text;
      // The selected value must name a RelationalOperator member, or Enum.Parse throws.
      expression.RelationalOperator = (RelationalOperator)Enum.Parse(typeof(RelationalOperator), DropDownListRelOp.SelectedValue);
      
      int iMessageFieldID = 0;
      // When nothing is selected or the value is not an integer, MessageFieldID keeps its loaded
      // or default value.
      if (int.TryParse(DropDownListMessageFields.SelectedValue, out iMessageFieldID))
        expression.MessageFieldID = iMessageFieldID;
      
      return expression;
    }
    #endregion
  }
}
