/*
 * Maps the user_action table's columns to typed properties for loading, editing and deleting user
 * actions. Each property reads or writes a named column through the DAOItem base accessors, with
 * the guid held as text and the time stamp as UTC. Rows are loaded with LoadByID or LoadByGuid.
 * RemoveUserActionData deletes a capped batch of old rows for one application, using SQL specific
 * to the database type.
 */
using System;
using System.Data;

using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;

using WelmeRel.Terminal;

namespace WelmeRel.Terminal.UserAction.DAO
{
    public class UserActionWriterDAO : DAOItem
    {
        public UserActionWriterDAO()
          : base("user_action")
        {

        }

        /// <summary>
        /// Guid of the action, needed for synchronization with Client
        /// </summary>
        public Guid Guid
        {
            get
            {
                // An empty or missing guid reads back as Guid.Empty rather than throwing; any
                // other text must parse as a Guid.
                string strGuid = GetString("guid");
                return (!string.IsNullOrEmpty(strGuid) ? new Guid(strGuid) :
                  Guid.Empty);
            }
            set
            {
                // Written in the default hyphenated 36-character form, which is the form
                // LoadByGuid searches for.
                SetString("guid", value.ToString());
            }
        }

        public int UserID
        {
            get
            {
                return GetInteger("user_id");
            }
            set
            {
                SetInteger("user_id", value);
            }
        }

        public int ApplicationID
        {
            get
            {
                return GetInteger("application_id");
            }
            set
            {
                SetInteger("application_id", value);
            }
        }

        public int ObjectID
        {
            get
            {
                return GetInteger("object_id");
            }
            set
            {
                SetInteger("object_id", value);
            }
        }

        public string ObjectType
        {
            get
            {
                return GetString("object_type");
            }
            set
            {
                SetString("object_type", value);
            }
        }

        public string ObjectData
        {
            get
            {
                return GetString("object_data");
            }
            set
            {
                // Longer text is cut to the column's MaxLength from the DataSet schema, so this
                // setter needs the user_action table and its object_data column to be present. For
                // example, with MaxLength 4000 a 4100-character value keeps its first 4000
                // characters; null and empty values are stored unchanged.
                string strObjectData = value;
                int iMaxObjectDataLen = DataSet.Tables["user_action"].Columns
                  ["object_data"].MaxLength;

                if (!string.IsNullOrEmpty(strObjectData) && 
                  strObjectData.Length > iMaxObjectDataLen)
                {
                    strObjectData = strObjectData.Substring(0, iMaxObjectDataLen);
                }
              
                SetString("object_data", strObjectData);
            }
        }

        public string Category
        {
            get
            {
                return GetString("category");
            }
            set
            {
                SetString("category", value);
            }
        }

        public string Message
        {
            get
            {
                return GetString("message");
            }
            set
            {
                SetString("message", value);
            }
        }

        public DateTime Time
        {
            get
            {
                return GetUtcDateTime("time_stamp");
            }
            set
            {
                SetUtcDateTime("time_stamp", value);
            }
        }

        public bool Confirmed
        {
          get
          {
            return GetBool("confirmed");
          }
          set
          {
            SetBool("confirmed", value);
          }
        }

        /// <summary>
        /// The BO type always reads as empty, and assignments to it are ignored.
        /// </summary>
        public override string BOType
        {
            get
            {
                return string.Empty;
            }
            set
            {

            }
        }

        public override void LoadByID(int iID)
        {
            // Fills with the rows whose user_action_id equals iID.
            Fill("SELECT * FROM user_action WHERE user_action_id = " + iID);
        }

        public void LoadByGuid(Guid guid)
        {
            // Matches the guid text in the same hyphenated form the Guid setter writes.
            Fill("SELECT * FROM user_action WHERE guid = '" + guid.ToString() + "'");
        }

        /// <summary>
        /// Deletes at most iCount rows of one application whose time stamp is before dtOlderThan,
        /// and returns what ExecuteNonQuery reports. MySQL takes the cap as a trailing LIMIT; every
        /// other database type gets DELETE TOP(n). For example, application 3 with count 500 on
        /// MySQL yields "DELETE FROM user_action WHERE application_id = 3 AND time_stamp &lt; ...
        /// LIMIT 500".
        /// </summary>
        public int RemoveUserActionData(int iApplicationID, DateTime dtOlderThan, int iCount)
        {
            if (Privitix.DAO.DAOFactory.DatabaseType == "MySQL")
                return ExecuteNonQuery(string.Format(
                    "DELETE FROM user_action WHERE application_id = {0} AND time_stamp < {1} LIMIT {2}",
                    iApplicationID, DAOBase.BuildDateTimeString(dtOlderThan), iCount));
            else
                return ExecuteNonQuery(string.Format(
                    "DELETE TOP({2}) FROM user_action WHERE application_id = {0} AND time_stamp < {1}",
                    iApplicationID, DAOBase.BuildDateTimeString(dtOlderThan), iCount));
            
        }
    }
}
