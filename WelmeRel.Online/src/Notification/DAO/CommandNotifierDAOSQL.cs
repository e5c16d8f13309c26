/*
 * Extends the notifier data access object with two child tables: recipient tags and a message
 * template row. When the parent row loads, OnLoaded fills both child tables for the same notifier
 * ID and caches the template text; tag IDs are copied lazily into a list that callers edit through
 * RecipientTags. Update diffs that list against the tag rows, deleting missing tags and adding new
 * ones, then updates or inserts the template row and saves through the base Update. Every save
 * that is not a delete requires non-null template text.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace WelmeRel.Online.Notification.DAO
{
    public abstract class CommandNotifierDAOSQL:NotifierDAOSQL
    {
        /// <summary>
        /// Cached copy of template_text; null means no template row was loaded or set, and Update
        /// then throws NoMessageTemplateException.
        /// </summary>
        private string m_strTemplateMessageText = null;

        public CommandNotifierDAOSQL():this(false)
        {
        }
        protected readonly string CHILD_TAG_TABLE = "notifier_tags";
        protected readonly string CHILD_MESSAGE_TEMPLATE_TABLE = "message_template";

        /// <summary>
        /// Working list of tag IDs, edited in place by callers and by Update; m_bIsTagLoaded says
        /// whether it has been built from the tag table since the last load or save.
        /// </summary>
        List<int> m_lstTagIDs = new List<int>();
        bool m_bIsTagLoaded = false;

        /// <summary>
        /// Registers both child tables so they are part of the data set; bPooled is passed through
        /// to the base.
        /// </summary>
        protected CommandNotifierDAOSQL( bool bPooled ):base( bPooled )
        {
            AddTable( CHILD_TAG_TABLE );
            AddTable( CHILD_MESSAGE_TEMPLATE_TABLE );
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);

            // Links the tag and template tables to the parent notifier row by notifier_id; the
            // final false means no constraints are created, so the relations add no key checks
            // between the rows.
            ds.Relations.Add("notifier_tag", ds.Tables[CHILD_TAG_TABLE].Columns["notifier_id"], ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"], false);
            ds.Relations.Add("message_template_notifier", ds.Tables[PARENT_TABLE_NAME].Columns["notifier_id"],
                ds.Tables[CHILD_MESSAGE_TEMPLATE_TABLE].Columns["notifier_id"], false);
        }

        /// <summary>
        /// Returns true for every instance, including all derived email notifier DAOs.
        /// </summary>
        protected override bool DisablePoolingOnDataSetAccess
        {
            get
            {
                return true;
            }
        }

        public override void LoadByID(int iID)
        {
            // Clearing the flag first makes the next RecipientTags read rebuild the list from the
            // newly loaded tag rows instead of returning tags of the previous notifier.
            m_bIsTagLoaded = false;
            base.LoadByID(iID);
        }

        public virtual string MessageTemplateText
        {
            get { return m_strTemplateMessageText; }
            set { m_strTemplateMessageText = value; }
        }

        /// <summary>
        /// Returns the same list instance on every read; the first read after a load or save
        /// rebuilds it from the tag rows, and later edits to it are what Update persists.
        /// </summary>
        public List<int> RecipientTags
        {
            get
            {
                // Should only be propulated ones
                if(!m_bIsTagLoaded)
                {
                    m_lstTagIDs.Clear();
                    foreach (DataRow row in this.DataSet.Tables[CHILD_TAG_TABLE].Rows)
                    {
                        m_lstTagIDs.Add(GetInteger("tag_id", row));
                    }
                    m_bIsTagLoaded = true;
                }

                return m_lstTagIDs;
            }
        }
        protected override void OnLoaded(string strTableName)
        {
            // A parent load triggers loading of both child tables by notifier ID; a load of the
            // tag table alone only rebuilds the tag list.
            if (strTableName == PARENT_TABLE_NAME)
            {
                // The datatable has already been loaded with DAOSQL.LoadByID(), now also the other tables will be loaded.

                // ---------------
                // Tags:
                //

                this.Fill("SELECT * FROM " + CHILD_TAG_TABLE + " WHERE notifier_id = " + ID, CHILD_TAG_TABLE);

                // ---------------
                // Message template:
                //

                this.Fill("SELECT * FROM " + CHILD_MESSAGE_TEMPLATE_TABLE + " WHERE notifier_id = " + ID, CHILD_MESSAGE_TEMPLATE_TABLE);
                // Reset before reading so a notifier without a template row ends up with null, not
                // the previous notifier's text.
                m_strTemplateMessageText = null;
                if (!IsDerivedTableEmpty(CHILD_MESSAGE_TEMPLATE_TABLE))
                {
                    m_strTemplateMessageText = GetString(CHILD_MESSAGE_TEMPLATE_TABLE, "template_text");
                }
            }
            else if (strTableName == CHILD_TAG_TABLE)
            {
                // Only Tags have been loaded:
                m_lstTagIDs.Clear();
                foreach (DataRow row in this.DataSet.Tables[CHILD_TAG_TABLE].Rows)
                {
                    m_lstTagIDs.Add(GetInteger("tag_id", row));
                }
                m_bIsTagLoaded = true;
            }

            base.OnLoaded(strTableName);
        }

        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            // Only inserts into the parent and template tables reach the base handler; inserted
            // tag rows are not passed on.
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                base.OnRowInserted(e);
            }
            else if (e.Row.Table.TableName == CHILD_MESSAGE_TEMPLATE_TABLE)
            {
                base.OnRowInserted(e);
            }
        }

        public override void Update()
        {
            // ------------
            // Update the tables
            //

            if (this.IsBaseNew)
            {
                // Update after the base table have been updated to get the newly inserted ID.
                base.Update();
            }

            // For a deleted notifier only the base save runs; the template check and tag diff
            // below are skipped and the tag cache is marked stale.
            if(this.IsBaseDataRowDeleted) // If we have deleted the object, only need to update the base class.
            {
                base.Update();
                m_bIsTagLoaded = false;
                return;
            }

            // Checked before any child row is touched, so a notifier without template text is not
            // saved past this point.
            if (m_strTemplateMessageText == null)
            {
                throw new NoMessageTemplateException("No message template specified for notifier ID = " + ID);
            }

            // Example: tag rows 3 and 5 with a list of 5 and 7 delete row 3 and remove 5 from the
            // list, leaving only 7 to be added below.
            foreach (DataRow row in this.DataSet.Tables[CHILD_TAG_TABLE].Rows)
            {
                int iID = GetInteger("tag_id",row);
                if (!RecipientTags.Contains(iID))
                {
                    // Is the case when the row has been removed from the lstEmailTags:
                    row.Delete();
                }
                RecipientTags.Remove(iID);
            }

            // Add the new rows
            foreach (int iID in RecipientTags)
            {
                // Rows.Find looks up by the pair (notifier ID, tag ID), so the tag table must have
                // that pair as its primary key; pairs already present are not added twice.
                if (DataSet.Tables[CHILD_TAG_TABLE].Rows.Find(new object[] { this.ID, iID }) == null)
                {
                    DataRow newRow = DataSet.Tables[CHILD_TAG_TABLE].NewRow();
                    SetInteger(newRow, "tag_id", iID);
                    SetInteger(newRow, "notifier_id", this.ID);
                    DataSet.Tables[CHILD_TAG_TABLE].Rows.Add(newRow);
                }
            }

            // -------------
            // Message template:
            //

            if (this.DataSet.Tables[CHILD_MESSAGE_TEMPLATE_TABLE].Rows.Count == 1)
            {
                // Only the first data row is supported
                DataRow row = this.DataSet.Tables[CHILD_MESSAGE_TEMPLATE_TABLE].Rows[0];
                // Update:
                if (m_strTemplateMessageText != null)
                {
                    // An existing single template row is updated in place with the cached text.
                    SetString(row, "template_text", m_strTemplateMessageText);
                }
                else
                {
                    throw new NoMessageTemplateException("No message template specified for notifier ID = " + ID);
                }
            }
            else
            {
                // Reached when the template table has zero rows or more than one; in both cases a
                // new row with this notifier's ID is added.
                if (m_strTemplateMessageText != null)
                {
                    // Insert new record:
                    DataRow row = DataSet.Tables[CHILD_MESSAGE_TEMPLATE_TABLE].NewRow();
                    SetString(row, "template_text", m_strTemplateMessageText);
                    SetInteger(row, "notifier_id", this.ID);
                    DataSet.Tables[CHILD_MESSAGE_TEMPLATE_TABLE].Rows.Add(row);
                }
                else
                {
                    throw new NoMessageTemplateException("No message template specified for notifier ID = " + ID);
                }
            }

            // Saves all tables, including the tag rows deleted and added above.
            base.Update();

            // The diff removed existing tags from the list, so it is marked stale and rebuilt from
            // the rows on the next read.
            m_bIsTagLoaded = false;
        }
    }
}
