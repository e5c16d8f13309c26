/*
 * Edits a driver ID event expression through a web user control. FromEventExpression fills the
 * drop-down with the string-typed message fields of the default namespace and sets the two check
 * boxes from the expression. ToEventExpression reads those controls back into a
 * DriverIDExpression. Each check box shows the inverse of its stored flag, StayLoggedIn or
 * AcceptZero, and both methods negate it, so a round trip keeps the stored values. Changing the
 * drop-down raises OnIsDirty so the host can mark the form as changed.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Web.UI;
using WelmeRel.WebControls.EventExpressions;
using WelmeRel.Online.Event;
using WelmeRel.Online.DriverID;
using Privitix.Message;

namespace WelmeRel.WebControls.DriverID
{
    public class DriverIDExpressionControl : UserControlBase, IEventExpressionControl
    {
        #region Controls

        protected DropDownList DropDownListMessageFields;
        protected CheckBox CheckBoxStayLoggedIn;
        protected CheckBox CheckBoxAcceptZero;

        #endregion

        #region Protected members

        /// <summary>
        /// Backing cache for MessageFields. It stays null until the first read, then holds the
        /// filtered, sorted list for the life of this control instance, so the reader is queried at
        /// most once.
        /// </summary>
        private List<MessageField> m_lstMessageFields = null;

        protected List<MessageField> MessageFields
        {
            get
            {
                if (m_lstMessageFields == null)
                {
                    MessageNamespace msgNamespace = MessageNamespace.GetDefaultNamespace();
                    MessageFieldReader reader = new MessageFieldReader();

                    m_lstMessageFields = new List<MessageField>(reader.GetMessageFieldByNamespace(msgNamespace.Name));

                    // Only fields whose declared type is String are offered in the drop-down.
                    m_lstMessageFields.RemoveAll(mf => mf.FieldType != typeof(String));
                    // Sorts by the localized display name that the drop-down shows, ignoring case,
                    // so the visible order is alphabetical in the user's language rather than by
                    // key.
                    m_lstMessageFields.Sort((a, b) => string.Compare(WebContext.Locale.Lang["GenericComponents"].Server[a.LocaleKey], WebContext.Locale.Lang["GenericComponents"].Server[b.LocaleKey], StringComparison.InvariantCultureIgnoreCase));
                }
                return m_lstMessageFields;
            }
        }

        #endregion

        #region Events

        protected void DropDownListMessageFields_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.OnIsDirty != null)
                this.OnIsDirty(this, EventArgs.Empty);
        }

        #endregion

        #region IEventExpressionControl methods

        public event EventHandler OnIsDirty;

        public void FromEventExpression(EventExpression expression)
        {
            // Direct cast, so any other EventExpression subtype throws InvalidCastException here.
            WelmeRel.Online.DriverID.DriverIDExpression dif = (WelmeRel.Online.DriverID.DriverIDExpression)expression;

            DropDownListMessageFields.Items.Clear();

            foreach (MessageField field in MessageFields)
            {
                ListItem item = new ListItem(WebContext.Locale.Lang["GenericComponents"].Server[field.LocaleKey], field.ID.ToString());
                // Marks the item whose ID equals the stored MessageFieldID. If no field matches,
                // no item is marked and the drop-down falls back to its first entry.
                item.Selected = field.ID == dif.MessageFieldID;
                DropDownListMessageFields.Items.Add(item);
            }
            CheckBoxStayLoggedIn.Text = Lang.Server["CC_EXPRESSION_DRIVER_ID_STAYLOGGEDIN"];
            // The box is checked when the stored flag is false. ToEventExpression applies the same
            // negation, so the value survives a load and save unchanged.
            CheckBoxStayLoggedIn.Checked = !dif.StayLoggedIn;
            CheckBoxAcceptZero.Text = Lang.Server["CC_EXPRESSION_DRIVER_ID_ACCEPTZERO"];
            CheckBoxAcceptZero.Checked = !dif.AcceptZero;
        }

        public EventExpression ToEventExpression(int iEventExpressionID)
        {
            DriverIDExpression dif = new DriverIDExpression();

            // A positive ID loads the existing expression, so properties this control does not
            // edit keep their stored values. Zero or less builds a new expression.
            if (iEventExpressionID > 0)
            {
                dif.LoadByID(iEventExpressionID);
            }

            int msgFieldID = 0;

            // An empty or non-numeric selection leaves MessageFieldID at its loaded or default
            // value.
            if (int.TryParse(DropDownListMessageFields.SelectedValue, out msgFieldID))
                dif.MessageFieldID = msgFieldID;

            dif.StayLoggedIn = !CheckBoxStayLoggedIn.Checked;
            dif.AcceptZero = !CheckBoxAcceptZero.Checked;

            return dif;
        }

        #endregion
    }
}
