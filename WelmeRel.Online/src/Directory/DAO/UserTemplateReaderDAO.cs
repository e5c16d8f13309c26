/*
 * Reads user templates together with their items through one joined query and groups the flat rows
 * into bag objects. Each query method stores its SQL in a field that GetSqlCommand hands to the
 * base reader, so the text must be set before Execute runs. ExecuteToBags is a deferred iterator:
 * the query runs only when the result is enumerated. Setting another command on the same instance
 * before that changes what it reads.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using Privitix.DAO;

namespace WelmeRel.Online.Directory.DAO
{
    /// <summary>
    /// Read user templates
    /// </summary>
    public class UserTemplateReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Shared by all query methods, so the last one called decides what the next Execute reads.
        /// </summary>
        private string m_strSqlCommand;

        /// <summary>
        /// Get user templates for supplied application ID
        /// </summary>
        public IEnumerable<UserTemplateBag> GetUserTemplates(int iApplicationID)
        {
            m_strSqlCommand = "SELECT t.*, i.* FROM user_template t " +
                "LEFT JOIN user_template_item i ON i.user_template_id = t.user_template_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND (t.access_mask IS NULL OR t.access_mask = 0) " +
                "ORDER BY t.template_name ASC";

            return ExecuteToBags();
        }

        public IEnumerable<UserTemplateBag> GetUserTemplateAccessMasks(int iApplicationID)
        {
            m_strSqlCommand = "SELECT t.*, i.* FROM user_template t " +
                "LEFT JOIN user_template_item i ON i.user_template_id = t.user_template_id " +
                "WHERE t.application_id = " + iApplicationID +
                " AND t.access_mask = 1 " +
                "ORDER BY t.template_name ASC";

            return ExecuteToBags();
        }

        /// <summary>
        /// Rows are grouped into one bag per run of equal user_template_id, and the start of a new
        /// run yields the previous bag. The starting value of -1 never equals a stored ID, so the
        /// first row always opens a bag.
        /// </summary>
        public IEnumerable<UserTemplateBag> ExecuteToBags()
        {
            int last = -1;
            UserTemplateBag result = null;

            foreach(IDataReader record in Execute())
            {
                int id = GetInteger(record, "user_template_id");

                if(id != last)
                {
                    if(result != null)
                    {
                        yield return result;
                    }

                    last = id;

                    // Templates flagged as access masks become UserTemplateAccessMaskBag; all
                    // others become a plain UserTemplateBag.
                    result = GetBool(record, "access_mask")
                        ? new UserTemplateAccessMaskBag()
                        : new UserTemplateBag();

                    result.ID = id;
                    result.Name = GetString(record, "template_name");
                    result.Items = new Dictionary<string, UserTemplateItemBag>();
                }

                string fieldID = GetString(record, "field_id");

                // Under the LEFT JOIN, a template with no items comes back as one row with no
                // field_id. That row is skipped, leaving an empty Items dictionary.
                if(fieldID != null)
                {
                    UserTemplateItemBag item = new UserTemplateItemBag();

                    item.Visible = GetBool(record, "visible");
                    item.Required = GetBool(record, "required");
                    item.DefaultValue = UserTemplate.DefaultValueAsObject(GetString(record, "default_value"));

                    // Assigning through the indexer keeps the last row when a field_id repeats.
                    result.Items[fieldID] = item;
                }
            }

            // Yields the final bag, which no later change of ID would have emitted. With no rows
            // at all, nothing is yielded.
            if(result != null)
            {
                yield return result;
            }
        }

        /// <summary>
        /// Runs at once, not lazily. The inner JOIN drops templates without items, so such
        /// templates return null, just as unknown IDs do.
        /// </summary>
        public UserTemplateBag GetUserTemplatesByID(int iTemplateID)
        {
            m_strSqlCommand = "SELECT t.*, i.* FROM user_template t " +
                "JOIN user_template_item i ON i.user_template_id = t.user_template_id " +
                "WHERE i.user_template_id = " + iTemplateID;

            int last = -1;
            UserTemplateBag result = null;

            foreach(IDataReader record in Execute())
            {
                int id = GetInteger(record, "user_template_id");

                if(id != last)
                {
                    last = id;

                    result = GetBool(record, "access_mask")
                        ? new UserTemplateAccessMaskBag()
                        : new UserTemplateBag();

                    result.ID = id;
                    result.Name = GetString(record, "template_name");
                    result.Items = new Dictionary<string, UserTemplateItemBag>();
                }

                string fieldID = GetString(record, "field_id");
                UserTemplateItemBag item = new UserTemplateItemBag();

                item.Visible = GetBool(record, "visible");
                item.Required = GetBool(record, "required");
                item.DefaultValue = UserTemplate.DefaultValueAsObject(GetString(record, "default_value"));

                result.Items.Add(fieldID, item);
            }

            return result;
        }

        protected override string GetSqlCommand()
        {
            return m_strSqlCommand;
        }
    }
}
