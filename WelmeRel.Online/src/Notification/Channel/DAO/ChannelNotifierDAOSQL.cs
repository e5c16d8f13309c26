using System;
using System.Data;
using System.Data.Common;
using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.Notification.Email;


namespace WelmeRel.Online.Notification.Channel.DAO
{
	/// <summary>
	/// Notifier DAO that adds a channel_notifier row and an optional message_template row, both
	/// keyed by notifier_id.
	/// </summary>
	public abstract class ChannelNotifierDAOSQL : NotifierDAOSQL
	{
        /// <summary>
        /// Null means no template: on Update an existing template row is deleted and none is added.
        /// </summary>
        private string m_strTemplateMessageText = null;

		#region Constructors
		public ChannelNotifierDAOSQL() : base()
		{
            // The tables must be added before the relations below refer to them.
            this.AddTable("message_template");
            this.AddTable("channel_notifier");

            // add relations between parent and child.
            this.DataSet.Relations.Add("channel_notifier", this.DataSet.Tables[NotifierDAOSQL.PARENT_TABLE_NAME].Columns["notifier_id"], this.DataSet.Tables["channel_notifier"].Columns["notifier_id"], false);
            this.DataSet.Relations.Add("message_template_notifier", this.DataSet.Tables[NotifierDAOSQL.PARENT_TABLE_NAME].Columns["notifier_id"], this.DataSet.Tables["message_template"].Columns["notifier_id"], false);
		}
		#endregion

		#region Published interface
        /// <summary>
        /// Held only in this field; it reaches the message_template row only when Update runs.
        /// </summary>
        public string MessageTemplateText
        {
            get {
                return m_strTemplateMessageText;
            }

            set {
                m_strTemplateMessageText = value;
            }
        }

        public Int32 ChannelID
        {
            get
            {
                return GetInteger("channel_notifier", "gate_event_channel_id");
            }
            set
            {
                SetInteger("channel_notifier", "gate_event_channel_id", value);
            }
        }

        #endregion

        #region Overrides

        protected override void OnLoaded(string strTableName)
        {
            // Child rows are loaded only when the parent row loads, so ID is already known.
            if (strTableName == NotifierDAOSQL.PARENT_TABLE_NAME)
            {
                Fill("SELECT * FROM channel_notifier WHERE notifier_id = " + ID, "channel_notifier");
                Fill("SELECT * FROM message_template WHERE notifier_id = " + ID, "message_template");

                if (false == IsDerivedTableEmpty("message_template"))
                {
                    m_strTemplateMessageText = GetString("message_template", "template_text");
                }
                
                // A missing child row is created so that ChannelID can be set on an older
                // notifier.
                if (IsDerivedTableEmpty("channel_notifier"))
                {
                    SetInteger("channel_notifier", "notifier_id", ID);
                }                
            }
            base.OnLoaded(strTableName);
        }

        /// <summary>
        /// Once the parent row is inserted its new ID is written into the channel row, before that
        /// row is saved.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == NotifierDAOSQL.PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
                
                SetInteger("channel_notifier", "notifier_id", ID);
            }
            else if (e.Row.Table.TableName == "message_template")
            {
                base.OnRowInserted(e);
            }
            else if (e.Row.Table.TableName == "channel_notifier")
            {
                // Reloaded after insert so the in-memory row matches the database.
                Fill("SELECT * FROM channel_notifier WHERE notifier_id = " + ID, "channel_notifier");                                
            }
        }

        /// <summary>
		/// Write back to Database.
		/// </summary>
		public override void Update()
		{
            // first save the parent row if new 
            // otherwise the child table will not have any id to use
            if (this.IsBaseNew) base.Update();

            // we need to handle deleted child rows before it
            // actually is deleted, so we save the state manually
            // before returning. This code path will only happen if
            // this object is not new.
            if (this.BaseDataRow.RowState == DataRowState.Deleted)
            {
                base.Update();
                return;
            }

            // if there is exactly one template row, modify or delete it,
            // otherwise add a new row.
            if (this.DataSet.Tables["message_template"].Rows.Count == 1)
            {
                DataRow row = this.DataSet.Tables["message_template"].Rows[0];
                if (m_strTemplateMessageText != null)
                {
                    SetString(row, "template_text", m_strTemplateMessageText);
                }
                else
                {
                    row.Delete(); // will be removed in DB.
                }
            }
            else
            {
                // add child row
                if (m_strTemplateMessageText != null)
                {
                    // This branch also runs when more than one template row exists, which adds yet
                    // another row.
                    DataRow row = this.DataSet.Tables["message_template"].NewRow();
                    SetString(row, "template_text", m_strTemplateMessageText);
                    SetInteger(row, "notifier_id", ID);
                    this.DataSet.Tables["message_template"].Rows.Add(row);
                }
            }

            // save back to database
            base.Update();
		}
        #endregion
	} // End of class
}
