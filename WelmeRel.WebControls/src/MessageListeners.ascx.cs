using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Web.UI;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Net.Command;
using WelmeRel.Online.Net;
namespace WelmeRel.WebControls
{
    /// <summary>
    /// User control listing NMEA listeners sorted by description, with start, stop and address/port
    /// editing per row.
    /// </summary>
    public class MessageListeners : UserControlBase, ILayoutContent
    {
        protected Label LabelError;
        protected GridView GridViewListeners;

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        public void OnLoaded(bool bIsPostBack)
        {
            try
            {
                // On postback the grid comes back from view state. The event handlers rebind after
                // they change state or send a command.
                if (!bIsPostBack)
                {
                    m_BindListeners();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown in the label instead of being rethrown, so the page
                // still renders.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                LabelError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Binds the listeners to the gridview
        /// </summary>
        private void m_BindListeners()
        {
            LabelError.Text = string.Empty;

            SelectListenersCmdBuilder cmdselectlisteners = new SelectListenersCmdBuilder();
            GenericCmd cmd = this.ExecuteCmd(cmdselectlisteners);

            TableCmdBuilder cmdlisteners = new TableCmdBuilder(cmd);

            // Sort the list by description
            List<FRROW> sortedlist = new List<FRROW>();
            // Copy the rows into a list so they can be sorted before binding.
            foreach (FRROW l in cmdlisteners.GetRows())
            {
                sortedlist.Add(l);
            }
            // Null descriptions sort before all others, and the comparison follows the current
            // culture.
            sortedlist.Sort(delegate(FRROW a, FRROW b) { return string.Compare(a.GetField("Description"), b.GetField("Description")); });

            GridViewListeners.DataSource = sortedlist;
            GridViewListeners.DataBind();
        }

        /// <summary>
        /// Called when the user has clicked the "Edit" button in the GridView.
        /// </summary>
        protected void GridViewListeners_RowEditing(object sender, GridViewEditEventArgs e)
        {
            try
            {
                // Set the edit row before rebinding so that this row is bound with its edit
                // template.
                GridViewListeners.EditIndex = e.NewEditIndex;
                m_BindListeners();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                LabelError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Called before the row event above (GridViewListeners_RowEditing), this event catches our custom event (command, i.e. the Edit, Start, Stop & Save buttons)
        /// </summary>
        protected void GridViewListeners_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                string listenerid = null;

                // If the Stop button were clicked then Stop the current listener
                if (e.CommandName == "Stop")
                {
                    listenerid = e.CommandArgument as string;
                    // A missing or non-numeric argument makes int.Parse throw, which is caught and
                    // shown in LabelError.
                    StopListenerCmdBuilder cmdstop = new StopListenerCmdBuilder(int.Parse(listenerid));
                    this.ExecuteCmd(cmdstop);
                    m_BindListeners();
                }

                // Start the selected listener
                if (e.CommandName == "Start")
                {
                    listenerid = e.CommandArgument as string;
                    StartListenerCmdBuilder cmdstart = new StartListenerCmdBuilder(int.Parse(listenerid));
                    this.ExecuteCmd(cmdstart);
                    m_BindListeners();
                }

                // Save the data row
                if (e.CommandName == "Save")
                {
                    listenerid = e.CommandArgument as string;
                    GridView view = (GridView)sender;
                    // Save is only reachable from a row in edit mode, so EditIndex points at that
                    // row. If EditIndex is -1, Rows[-1] throws, and the catch below shows the
                    // message.
                    TextBox tb = (TextBox)view.Rows[view.EditIndex].FindControl("TextBoxServerPort");
                    string port = tb.Text;
                    tb = (TextBox)view.Rows[view.EditIndex].FindControl("TextBoxServerAddress");
                    string address = tb.Text;

                    // A non-numeric port or listener ID makes int.Parse throw before any command
                    // is sent, so nothing is updated.
                    NmeaListenerBag nlb = new NmeaListenerBag(int.Parse(listenerid), false, address, int.Parse(port), 0, null);
                    UpdateListenerCmdBuilder cmdupdateip = new UpdateListenerCmdBuilder(nlb);
                    this.ExecuteCmd(cmdupdateip);

                    // Leave edit mode before rebinding. Otherwise the saved row would render again
                    // with its text boxes.
                    view.EditIndex = -1;
                    m_BindListeners();
                }
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                LabelError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Visual databinding, occurs when a row of the gridview is bound to its data
        /// </summary>
        protected void GridViewListeners_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Gets the current row from the database
                FRROW rowfromGridView = (FRROW)e.Row.DataItem;

                // If the listener were started
                if (Parser.ParseNmeaBool(rowfromGridView.GetField("IsStarted")))
                {
                    LinkButton tb;
                    tb = (LinkButton)e.Row.FindControl("StopListener");
                    // The ListenerID placed here is what RowCommand parses with int.Parse when
                    // Stop is clicked.
                    tb.CommandArgument = rowfromGridView.GetField("ListenerID");
                    tb.Enabled = true;
                    tb = (LinkButton)e.Row.FindControl("StartListener");
                    tb.Enabled = false;
                    tb = (LinkButton)e.Row.FindControl("EditListener");
                    tb.Enabled = false;
                }
                else  // if not started
                {
                    // If it were in edit mode and Listener were not running
                    if (e.Row.RowState == DataControlRowState.Edit || e.Row.RowState == (DataControlRowState.Alternate | DataControlRowState.Edit))
                    {
                        LinkButton tb;
                        tb = (LinkButton)e.Row.FindControl("StopListener");
                        tb.Enabled = false;
                        tb = (LinkButton)e.Row.FindControl("StartListener");
                        tb.Enabled = false;
                        tb = (LinkButton)e.Row.FindControl("SaveListener");
                        tb.CommandArgument = rowfromGridView.GetField("ListenerID");
                    }
                    else
                    {
                        LinkButton tb;
                        tb = (LinkButton)e.Row.FindControl("StopListener");
                        tb.Enabled = false;
                        tb = (LinkButton)e.Row.FindControl("StartListener");
                        tb.CommandArgument = rowfromGridView.GetField("ListenerID");
                        tb.Enabled = true;
                        // No CommandArgument on the grid's own Edit command: a set one is taken as
                        // the index of the row to edit (the listener ID would pick another row).
                        tb = (LinkButton)e.Row.FindControl("EditListener");
                        tb.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Called when an row in the grid view get its edit mode cancelled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void GridViewListeners_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            try
            {
                GridViewListeners.EditIndex = -1;
                m_BindListeners();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);

                LabelError.Text = ex.Message;
            }
        }

        /// <summary>
        /// Executes a NMEA command on the server
        /// </summary>
        protected GenericCmd ExecuteCmd(FRCMD cmd)
        {
            string strv4RuleServerAddress = ServerCapabilities.ServiceAddress();
            int v4RuleServerPort = ServerCapabilities.NmeaPort();

            WelmeRelClientCmd clientcmd = new WelmeRelClientCmd(strv4RuleServerAddress, v4RuleServerPort);

            // Every call opens its own connection as the system user and closes it after the one
            // command.
            clientcmd.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
            GenericCmd resultcmd = clientcmd.CmdToServer(cmd);
            clientcmd.Disconnect();
            return resultcmd;
        }
    }
}
