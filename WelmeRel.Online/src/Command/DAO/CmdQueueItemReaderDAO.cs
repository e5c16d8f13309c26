/*
 * Reads command queue items from the cmd_queue_item table and turns each result row into a
 * CmdQueueItemBag. Each query method builds one SQL string, passes it to SetSqlCommand and then
 * iterates Execute(), so the command must be set before any rows are read. The list queries join
 * device, users (twice: once for the client, once for the sender) and applications, and map every
 * row through ReaderToBag. GetLatestItem and GetItemByID select only the queue columns plus the
 * client's name and fill the joined fields with null, 0 and false instead. Methods returning
 * IEnumerable are iterators, so their SQL is built and run only when the caller starts
 * enumerating.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Privitix.DAO;
using Privitix.Message.DAO;
using Privitix.Message;

namespace WelmeRel.Online.Command.DAO
{
    public class CmdQueueItemReaderDAO : QueueItemReaderDAO
    {
        /// <summary>
        /// Overrides the base TableName; the queries below name cmd_queue_item directly in their
        /// SQL rather than reading this property.
        /// </summary>
        protected override string TableName
        {
            get { return "cmd_queue_item"; }
        }

        /// <summary>
        /// The whole restriction comes from BuildFilter. Its text is inserted between the last join
        /// and ORDER BY with no separator added, so a non-empty filter has to carry its own
        /// trailing space; an empty one is fine because the join text already ends in a space.
        /// </summary>
        public IEnumerable<CmdQueueItemBag> GetQueueList(DateTime dtStartTime, DateTime dtEndTime, List<DeliveryStatus> statusList, string strFullText, string strCommand)
        {
            string strFilter = BuildFilter(dtStartTime, dtEndTime, statusList, strFullText, strCommand);

            // users is joined twice: u is the client user (client_user_id) and sender is the
            // sender (sender_user_id). The inner joins drop any item whose device or either user
            // row is missing. The LEFT JOIN keeps items with no application and leaves
            // application_name null, which ReaderToBag treats as "no suffix".
            string strSql = "SELECT q.*, d.device_name, u.username, u.name, sender.username sender_username, a.name application_name " +
                            "FROM cmd_queue_item q " +
                                "JOIN device d ON d.device_id = q.client_device_id " +
                                "JOIN users u ON u.user_id = q.client_user_id " +
                                "JOIN users sender ON sender.user_id = q.sender_user_id " +
                                "LEFT JOIN applications a ON a.application_id = q.application_id " +
                            strFilter + "ORDER BY cmd_queue_item_id DESC";

            this.SetSqlCommand(strSql);
            
            // Because this is an iterator, the query only runs when enumeration starts. Each row
            // is converted while the reader is positioned on it, so the bag must be built before
            // moving to the next row.
            foreach (IDataReader reader in this.Execute())
                yield return ReaderToBag(reader);
        }

        /// <summary>
        /// Restricts to one application and an inclusive timestamp_queued window from dtFrom to
        /// dtTo. There is no ORDER BY, so rows come back in whatever order the database returns
        /// them.
        /// </summary>
        public IEnumerable<CmdQueueItemBag> GetQueueListByApplication(int iApplicationID, DateTime dtFrom, DateTime dtTo, bool bFilterSystemCommands, List<DeliveryStatus> statusList)
        {
            string strStatusFilter = string.Empty;

            // A null or empty statusList means no status restriction at all, not an empty result.
            // The fragment starts with " AND" so it can be appended directly to the WHERE clause.
            if (statusList != null && statusList.Count > 0)
            {
                strStatusFilter = " AND q.delivery_status IN (" + this.GetStatusFilter(statusList) + ")";
            }

            // Each appended fragment begins with a space. When bFilterSystemCommands is set,
            // commands whose gate_command_name starts with an underscore are excluded.
            string strSql = "SELECT q.*, d.device_name, u.username, u.name, sender.username sender_username, a.name application_name " +
                            "FROM cmd_queue_item q " +
                                "JOIN device d ON d.device_id = q.client_device_id " +
                                "JOIN users u ON u.user_id = q.client_user_id " +
                                "JOIN users sender ON sender.user_id = q.sender_user_id " +
                                "LEFT JOIN applications a ON a.application_id = q.application_id " +
                            "WHERE q.application_id = " + iApplicationID +
                                "  AND q.timestamp_queued >= " + DAOBase.BuildDateTimeString(dtFrom) +
                                " AND q.timestamp_queued <= " + DAOBase.BuildDateTimeString(dtTo) + " " +
                                (bFilterSystemCommands ? " AND LEFT(q.gate_command_name, 1) != '_'" : string.Empty) +
                                strStatusFilter;

            this.SetSqlCommand(strSql);

            foreach (IDataReader reader in this.Execute())
                yield return ReaderToBag(reader);
        }

         /// <summary>
         /// Matches an item if either its queue time or its last try time falls in the window. This
         /// means an item queued long before dtFrom but retried inside the window is still
         /// returned. A dtTo of DateTime.MinValue leaves the window open-ended upward.
         /// </summary>
         public IEnumerable<CmdQueueItemBag> GetUpdatedQueueListByApplication(int iApplicationID, DateTime dtFrom, DateTime dtTo, bool bFilterSystemCommands, List<DeliveryStatus> statusList, bool bShowSpecial)
        {
            string strStatusFilter = string.Empty;

            if (statusList != null && statusList.Count > 0)
            {
                strStatusFilter = " AND q.delivery_status IN (" + this.GetStatusFilter(statusList) + ")";
            }

            // strOnTime is a format template whose {0} is filled with a column name below. With
            // dtTo = MinValue it is empty, and string.Format returns an empty string. For example,
            // the queued branch then becomes "(q.timestamp_queued >= <from> )" with no upper
            // bound.
            string strOnTime = dtTo == DateTime.MinValue ? "" : "AND q.{0} <= " + DAOBase.BuildDateTimeString(dtTo);

            // gate_command is an inner join, so items without a matching gate_command row are
            // dropped, and gc.special is selected so ReaderToBag can read it. When bShowSpecial is
            // false, rows with special = 1 are excluded, while rows where special is 0 or NULL are
            // kept.
            string strSql = "SELECT q.*, d.device_name, u.username, u.name, sender.username sender_username, a.name application_name, gc.special " +
                            "FROM cmd_queue_item q " +
                                "JOIN device d ON d.device_id = q.client_device_id " +
                                "JOIN users u ON u.user_id = q.client_user_id " +
                                "JOIN users sender ON sender.user_id = q.sender_user_id " +
                                "JOIN gate_command gc ON q.gate_command_id = gc.gate_command_id " +
                                "LEFT JOIN applications a ON a.application_id = q.application_id " +
                            "WHERE q.application_id = " + iApplicationID +
                                "  AND ((q.timestamp_queued >= " + DAOBase.BuildDateTimeString(dtFrom) +
                                " " +string.Format(strOnTime,"timestamp_queued") + ")" + 
                                " OR" +
                                " (q.timestamp_last_try >= " + DAOBase.BuildDateTimeString(dtFrom) +
                                " " +string.Format(strOnTime,"timestamp_last_try") + "))" + 
                                (bFilterSystemCommands ? " AND LEFT(q.gate_command_name, 1) != '_'" : string.Empty) +
                                (bShowSpecial ? string.Empty : "AND (gc.special != 1 OR gc.special IS NULL)") + 
                                strStatusFilter;
                                
            this.SetSqlCommand(strSql);

             foreach (IDataReader reader in this.Execute())
                yield return ReaderToBag(reader);
        }

        /// <summary>
        /// Returns every item for one client device, ordered by descending cmd_queue_item_id, with
        /// no time or status restriction.
        /// </summary>
        public IEnumerable<CmdQueueItemBag> GetQueueListByDevice(int iDeviceID)
        {
            string strSql = "SELECT q.*, d.device_name, u.username, u.name, sender.username sender_username, a.name application_name " +
                            "FROM cmd_queue_item q " +
                                "JOIN device d ON d.device_id = q.client_device_id " +
                                "JOIN users u ON u.user_id = q.client_user_id " +
                                "JOIN users sender ON sender.user_id = q.sender_user_id " +
                                "LEFT JOIN applications a ON a.application_id = q.application_id " +
                            "WHERE q.client_device_id = " + iDeviceID +
                            " ORDER BY cmd_queue_item_id DESC";

            this.SetSqlCommand(strSql);
            
            foreach (IDataReader reader in this.Execute())
                yield return ReaderToBag(reader);
        }
               
        /// <summary>
        /// The enum is cast to int, so the comparison is made against the numeric status value
        /// stored in delivery_status.
        /// </summary>
        public IEnumerable<CmdQueueItemBag> GetFailedGuaranteed()
        {
            // Only guaranteed items in the PermanentFailure state are returned, newest first.
            string strSql = "SELECT q.*, d.device_name, u.username, u.name, sender.username sender_username, a.name application_name " +
                            "FROM cmd_queue_item q " +
                                "JOIN device d ON d.device_id = q.client_device_id " +
                                "JOIN users u ON u.user_id = q.client_user_id " +
                                "JOIN users sender ON sender.user_id = q.sender_user_id " +
                                "LEFT JOIN applications a ON a.application_id = q.application_id " +
                            "WHERE q.guaranteed = 1 AND delivery_status = " + ((int)DeliveryStatus.PermanentFailure) +
                            " ORDER BY cmd_queue_item_id DESC";

            this.SetSqlCommand(strSql);

            foreach (IDataReader reader in this.Execute())
                yield return ReaderToBag(reader);
        }

        /// <summary>
        /// Returns null when no row matches. The row limit depends on DAOFactory.DatabaseType:
        /// "MSSQL" prepends TOP 1 and "MySQL" appends LIMIT 1. For any other value neither is
        /// added, and the loop keeps whichever row it reads last. strCommandArg is compared with
        /// cmd_arg.sentence using LIKE rather than equality. Because cmd_arg is joined, one item
        /// with several matching arguments can produce several rows.
        /// </summary>
        public CmdQueueItemBag GetLatestItem(int iUserID, string strCommandName, string strCommandArg)
        {
            CmdQueueItemBag bag = null;

            string strSql = "SELECT " + (DAOFactory.DatabaseType.Equals("MSSQL") ? "TOP 1 " : "") + "cqi.*, u.name " +
                            "FROM cmd_queue_item cqi " + 
                                "JOIN cmd_arg ca ON ca.cmd_queue_item_id = cqi.cmd_queue_item_id " + 
                                "JOIN users u ON u.user_id = cqi.client_user_id " +
                            "WHERE cqi.client_user_id = " + iUserID + 
                                " AND cqi.gate_command_name = '" + DAOBase.EscapeString(strCommandName) + "'" + 
                                " AND ca.sentence LIKE '" + DAOBase.EscapeString(strCommandArg) + "'" +
                            " ORDER BY cqi.cmd_queue_item_id DESC " +
                                (DAOFactory.DatabaseType.Equals("MySQL") ? "LIMIT 1 " : "");

            this.SetSqlCommand(strSql);

            // bag is overwritten on every row, so the result is the last row read. When TOP 1 or
            // LIMIT 1 applies, that is the single row with the highest id.
            foreach (IDataReader reader in this.Execute())
            {
                // Only cqi.* and u.name are selected, so device name, username and application
                // name are passed as null, queue_id as 0 and guaranteed as false, rather than read
                // from the row.
                bag = new CmdQueueItemBag(DAOReaderBase.GetInteger(reader, "cmd_queue_item_id"),
                    DAOReaderBase.GetString(reader, "gate_command_name"),
                    DAOReaderBase.GetInteger(reader, "step_current"),
                    DAOReaderBase.GetInteger(reader, "step_max"),
                    DAOReaderBase.GetString(reader, "step_desc"),
                    DAOReaderBase.GetString(reader, "error_desc"),
                    DAOReaderBase.GetInteger(reader, "client_device_id"),
                    null, /// device_name
                    DAOReaderBase.GetInteger(reader, "client_user_id"),
                    null, /// username
                    null, /// application_name
                    (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), DAOReaderBase.GetInteger(reader, "delivery_status").ToString()),
                    DAOReaderBase.GetBool(reader, "outgoing"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_client"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_queued"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_delivered"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_last_try"),
                    DAOReaderBase.GetInteger(reader, "retry_count"),
                    DAOReaderBase.GetString(reader, "custom_state"),
                    0,
                    false,
                    DAOReaderBase.GetString(reader, "name"));
            }

            return bag;
        }

        /// <summary>
        /// Returns one bag per id found. Ids with no row, or whose client user row is missing from
        /// users, are simply absent from the result. There is no ORDER BY, so the result order is
        /// not tied to the order of arrCmdQueueItemID. Bags get the same reduced mapping as in
        /// GetLatestItem.
        /// </summary>
        public IEnumerable<CmdQueueItemBag> GetItemByID(long[] arrCmdQueueItemID)
        {
            string strSql = "SELECT cqi.*, u.name FROM cmd_queue_item cqi " +
                                "JOIN users u ON u.user_id = cqi.client_user_id " +
                            "WHERE cqi.cmd_queue_item_id IN " + DAOBase.BuildWhereInSQLString<long>(arrCmdQueueItemID);

            this.SetSqlCommand(strSql);
            
            foreach (IDataReader reader in this.Execute())
                yield return new CmdQueueItemBag(DAOReaderBase.GetInteger(reader, "cmd_queue_item_id"),
                    DAOReaderBase.GetString(reader, "gate_command_name"),
                    DAOReaderBase.GetInteger(reader, "step_current"),
                    DAOReaderBase.GetInteger(reader, "step_max"),
                    DAOReaderBase.GetString(reader, "step_desc"),
                    DAOReaderBase.GetString(reader, "error_desc"),
                    DAOReaderBase.GetInteger(reader, "client_device_id"),
                    null, /// device_name
                    DAOReaderBase.GetInteger(reader, "client_user_id"),
                    null, /// username
                    null, /// application_name
                    (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), DAOReaderBase.GetInteger(reader, "delivery_status").ToString()),
                    DAOReaderBase.GetBool(reader, "outgoing"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_client"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_queued"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_delivered"),
                    DAOReaderBase.GetUTCDateTime(reader, "timestamp_last_try"),
                    DAOReaderBase.GetInteger(reader, "retry_count"),
                    DAOReaderBase.GetString(reader, "custom_state"),
                    0,
                    false,
                    DAOReaderBase.GetString(reader, "name"));
        }

        /// <summary>
        /// Counts outgoing items for one client user and command, queued at or after dtSince, whose
        /// status is one of the four listed states. Items in any other state, such as
        /// PermanentFailure, are not counted.
        /// </summary>
        public int GetQueueItemCount(int iClientUserID, string strCommandName, DateTime dtSince)
        {
            int[] arrAllowedStates = new int[] {
                (int)DeliveryStatus.Delivered, (int)DeliveryStatus.Queued, (int)DeliveryStatus.Pending, (int)DeliveryStatus.QueuedRequiresAck,
            };

            // The \r\n breaks and padding are only whitespace to the database and do not change
            // the query.
            string strSql = "SELECT COUNT(*) AS item_count\r\n" +
                "                  FROM   cmd_queue_item\r\n" +
                "                  WHERE  outgoing = 1\r\n" +
                "                         AND client_user_id = " + iClientUserID + "\r\n" +
                "                         AND gate_command_name = '" + DAOBase.EscapeString(strCommandName) + "'\r\n" +
                "                         AND timestamp_queued >= " + DAOBase.BuildDateTimeString(dtSince) + "\r\n" +
                "                         AND delivery_status IN " + DAOBase.BuildWhereInSQLString<int>(arrAllowedStates);

            this.SetSqlCommand(strSql);

            // COUNT(*) produces exactly one row, so this returns its value on the first iteration.
            // The fallback of 0 below is reached only if Execute yields no rows.
            foreach (IDataReader reader in this.Execute())
                return DAOReaderBase.GetInteger(reader, "item_count");

            return 0;
        }


        /// <summary>
        /// Reads an IDataReader and constructs a bag based on column contents.
        /// The reader object must contain the following:
        ///   - Columns from cmd_queue_item table
        ///   - Column 'device_name' from device table
        ///   - Columns 'sender_username', 'username' and 'name' from users table
        ///   - Column 'application_name' from applications table
        /// </summary>
        /// <param name="reader">Reader object with open rows</param>
        private CmdQueueItemBag ReaderToBag(IDataReader reader)
        {
            // Builds the sender shown on the bag. When an application name is present it is
            // appended after "@": sender "ops" with application "Billing" becomes "ops@Billing".
            // When the application name is null or empty, as happens when the LEFT JOIN found no
            // application, the bare sender username is used.
            string senderUsername = DAOReaderBase.GetString(reader, "sender_username");
            string appName = DAOReaderBase.GetString(reader, "application_name");

            if (!string.IsNullOrEmpty(appName))
                senderUsername += "@" + appName;

            // The value passed in the slot that GetLatestItem and GetItemByID fill with null
            // (marked application_name there) is the combined sender string built above.
            // delivery_status is converted by parsing its integer as text with Enum.Parse, which
            // accepts a numeric string even if no named DeliveryStatus member has that value.
            // special is read only when ContainColumn reports the column present, as it is in
            // GetUpdatedQueueListByApplication's query; for the other queries it is false.
            return new CmdQueueItemBag(DAOReaderBase.GetInteger(reader, "cmd_queue_item_id"),
                DAOReaderBase.GetString(reader, "gate_command_name"),
                DAOReaderBase.GetInteger(reader, "step_current"),
                DAOReaderBase.GetInteger(reader, "step_max"),
                DAOReaderBase.GetString(reader, "step_desc"),
                DAOReaderBase.GetString(reader, "error_desc"),
                DAOReaderBase.GetInteger(reader, "client_device_id"),
                DAOReaderBase.GetString(reader, "device_name"),
                DAOReaderBase.GetInteger(reader, "client_user_id"),
                DAOReaderBase.GetString(reader, "username"),
                senderUsername,
                (DeliveryStatus)Enum.Parse(typeof(DeliveryStatus), DAOReaderBase.GetInteger(reader, "delivery_status").ToString()),
                DAOReaderBase.GetBool(reader, "outgoing"),
                DAOReaderBase.GetUTCDateTime(reader, "timestamp_client"),
                DAOReaderBase.GetUTCDateTime(reader, "timestamp_queued"),
                DAOReaderBase.GetUTCDateTime(reader, "timestamp_delivered"),
                DAOReaderBase.GetUTCDateTime(reader, "timestamp_last_try"),
                DAOReaderBase.GetInteger(reader, "retry_count"),
                DAOReaderBase.GetString(reader, "custom_state"),
                DAOReaderBase.GetInteger(reader, "queue_id"),
                DAOReaderBase.GetBool(reader, "guaranteed"),
                DAOReaderBase.GetString(reader, "name"),
                DAOReaderBase.GetInteger(reader, "gate_command_id"),
                this.ContainColumn("special") ? DAOReaderBase.GetBool(reader, "special") : false);
        }
    }
}
