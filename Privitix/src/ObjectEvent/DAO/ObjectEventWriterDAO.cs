using System;
using System.Data;
using Privitix.DAO;

namespace Privitix.ObjectEvent.DAO
{
    /// <summary>
    /// Class that writes data about objects related through Observer(pub-sub) relationships
    /// </summary>
    public class ObjectEventWriterDAO : DAOBase
    {
        /// <summary>
        /// Used both as the database table name and as the DataSet table name that Fill loads into.
        /// </summary>
        protected static readonly string BASE_TABLE = "obj_publisher_subscriber";

        /// <summary>
        /// Default constructor
        /// </summary>        
        public ObjectEventWriterDAO()
            : base(BASE_TABLE)
        { }


        /// <summary>
        /// Adds an observer(pub-sub) relationship to the dataset. Remember to commit the changes
        /// </summary>
        /// <param name="iPublisherID">The object id of the publisher</param>
        /// <param name="tPublisher"> The type of the publisher</param>
        /// <param name="iSubscriberID">The object id of the subscriber</param>
        /// <param name="tSubscriber">The type of the subscriber</param>
        /// <param name="strOperation">The event that the publisher may signal to the subscriber</param>
        /// <param name="iApplicationID">The application ID that the publisher and the subscriber belongs to</param>
        public void Add(int iPublisherID, Type tPublisher, int iSubscriberID, Type tSubscriber, string strOperation, int iApplicationID)
        {
            //select the row

            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.pub_id = " + iPublisherID + " AND er.pub_type_name = '" + tPublisher.FullName +
                "' AND er.sub_id = " + iSubscriberID + " AND er.sub_type_name = '" + tSubscriber.FullName +
                "' AND er.application_id = " + iApplicationID;
            // The query leaves operation out, so every operation for this pair and application is
            // loaded, and the match on operation happens in memory.
            Fill(strSql, BASE_TABLE);            
            // The operation comparison is ordinal and case-sensitive, so operations that differ
            // only in case become separate rows.
            DataRow dr = FindRow(BASE_TABLE, delegate(DataRow dri) { return GetString("operation", dri) == strOperation; });
            //if object is not found then it must be created
            if (dr == null)
            {
                // A new row stays Detached until it is added below; an existing row is updated in
                // place.
                dr = DataSet.Tables[BASE_TABLE].NewRow();
            }

            // Map values to dataset
            SetInteger(dr, "pub_id", iPublisherID);
            SetString(dr, "pub_type_name", tPublisher.FullName);
            // Only the short assembly name is stored, without version or public key.
            SetString(dr, "pub_assembly_name", tPublisher.Assembly.GetName().Name);
            SetInteger(dr, "sub_id", iSubscriberID);
            SetString(dr, "sub_type_name", tSubscriber.FullName);
            SetString(dr, "sub_assembly_name", tSubscriber.Assembly.GetName().Name);
            SetString(dr, "operation", strOperation);
            SetInteger(dr, "application_id", iApplicationID);
            // Only a newly created row is still Detached, so an existing row is never added twice.
            // Nothing is written until the caller commits.
            if (dr.RowState == DataRowState.Detached)
            {
                DataSet.Tables[BASE_TABLE].Rows.Add(dr);
            }            
        }
        /// <summary>
        /// Marks an observer relation(publisher and subscriber duo) for deletion
        /// </summary>
        /// <param name="iPublisherID"></param>
        /// <param name="iSubscriberID"></param>        
        /// <param name="iApplicationID"></param>
        public void Remove(int iPublisherID, Type tPublisherType, int iSubscriberID, Type tSubscriberType, string strOperation, int iApplicationID)
        {
            // Here the operation is part of the SQL, so only the rows for that one operation are
            // loaded and marked.
            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.pub_id = " + iPublisherID + " AND er.pub_type_name = '" + tPublisherType.FullName +
                "' AND er.sub_id = " + iSubscriberID + " AND er.sub_type_name = '" + tSubscriberType.FullName +
                "' AND er.operation = '" + EscapeString(strOperation) + "' AND er.application_id = " + iApplicationID;
            Fill(strSql, BASE_TABLE);
            // Delete only marks rows that were already loaded as Deleted; rows stay in the
            // collection, so the loop is not disturbed. The delete reaches the database on commit.
            foreach (DataRow drRemove in DataSet.Tables[BASE_TABLE].Rows)
            {
                drRemove.Delete();
            }
        }

        /// <summary>
        /// Marks all observer relations(publisher and subscriber pairs) belonging to the specified publisher for deletion
        /// </summary>
        /// <param name="publisher">the publisher to remove relations for</param>
        public void Remove(IPublisher publisher)
        {
            // Removes rows across all operations and applications for this publisher, matched on
            // its runtime type name.
            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.pub_id = " + publisher.ID +
                " AND er.pub_type_name = '" + publisher.GetType().FullName + "'";
            Fill(strSql, BASE_TABLE);
            foreach (DataRow drRemove in DataSet.Tables[BASE_TABLE].Rows)
            {
                drRemove.Delete();
            }
        }

        /// <summary>
        /// Marks all observer relations(publisher and subscriber pairs) belonging to the specified subscriber for deletion
        /// </summary>
        /// <param name="subscriber">the subscriber to remove relations for</param>
        public void Remove(ISubscriber subscriber)
        {
            // Works like the publisher overload, but on the subscriber columns.
            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.sub_id = " + subscriber.ID +
                " AND er.sub_type_name = '" + subscriber.GetType().FullName + "'";
            Fill(strSql, BASE_TABLE);
            foreach (DataRow drRemove in DataSet.Tables[BASE_TABLE].Rows)
            {
                drRemove.Delete();
            }
        }
        /// <summary>
        /// Marks all observer relations for a subscriber.
        /// </summary>
        /// <param name="iID">Object ID of the subscriber</param>
        /// <param name="type">Type of the subscriber</param>
        public void RemoveAllSubscribers(int iID, Type type)
        {
            // Works like Remove(ISubscriber), but takes the ID and type directly, so no instance
            // is needed.
            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.sub_id = " + iID +
                " AND er.sub_type_name = '" + type.FullName + "'";
            Fill(strSql, BASE_TABLE);
            foreach (DataRow drRemove in DataSet.Tables[BASE_TABLE].Rows)
            {
                drRemove.Delete();
            }            
        }

        /// <summary>
        /// Marks all observer relations for a subscriber type.
        /// </summary>        
        /// <param name="subscriberType">Type of the subscriber</param>
        public void RemoveAllSubscribersOfType(Type subscriberType)
        {
            // Marks every row of this subscriber type, whatever its ID, publisher or application.
            string strSql = "SELECT * FROM obj_publisher_subscriber er " +
                "WHERE er.sub_type_name = '" + subscriberType.FullName + "'";
            Fill(strSql, BASE_TABLE);
            foreach (DataRow drRemove in DataSet.Tables[BASE_TABLE].Rows)
            {
                drRemove.Delete();
            }                     
        }
    }
}
