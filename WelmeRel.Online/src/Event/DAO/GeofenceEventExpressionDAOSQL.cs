/*
 * Adds a child table, geofence_event_expression, to the expression row kept by the base class. The
 * child table holds the geofence tag id and the action, and is linked to the parent by
 * gate_event_expression_id. The child row is filled after the parent row loads. Its link column is
 * set from the parent ID after the parent is inserted, or after a load that finds no child row.
 */
using System;
using System.Data.Common;
using System.Data;
using WelmeRel.Online.Geofence;

namespace WelmeRel.Online.Event.DAO
{
    /// <summary>
    /// DataAccessObject for GeofenceEventExpression, contains implementation
    /// that is common for all SQL-databases.
    /// </summary>
    public abstract class GeofenceEventExpressionDAOSQL : EventExpressionDAOSQL
    {
        protected readonly string CHILD_TABLE_NAME = "geofence_event_expression";
        public GeofenceEventExpressionDAOSQL()
            : base(true)
        {
            // Registering the child table here makes it part of the DataSet that OnDataSetCreated
            // then links.
            AddTable(CHILD_TABLE_NAME);
        }

        protected override void OnDataSetCreated(System.Data.DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // The base call runs first so that both tables exist when the relation on
            // gate_event_expression_id is added.
            ds.Relations.Add("gate_event_expression_relation", ds.Tables[PARENT_TABLE_NAME].Columns["gate_event_expression_id"], ds.Tables[CHILD_TABLE_NAME].Columns["gate_event_expression_id"]);
        }

        /// <summary>
        /// The geofence tag id that will be involved in triggering
        /// this event.
        /// </summary>
        public int GeofenceTagID
        {
            get { return GetInteger(CHILD_TABLE_NAME, "tag_id"); }
            set { SetInteger(CHILD_TABLE_NAME, "tag_id", value); }
        }

        /// <summary>
        /// The action that the user needs to perform before the event will be
        /// triggered.
        /// </summary>
        public GeofenceAction Action
        {
            get { return (GeofenceAction)GetInteger(CHILD_TABLE_NAME, "geofence_action"); }
            set { SetInteger(CHILD_TABLE_NAME, "geofence_action", (int)value); }
        }


        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);
            // Only the parent insert produces the new ID. It is copied into the child row so the
            // child refers to its parent.
            if (e.Row.Table.TableName == PARENT_TABLE_NAME)
            {
                SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", ID);
            }
        }

        protected override void OnLoaded(string strLoadedTableName)
        {
            if (strLoadedTableName == PARENT_TABLE_NAME)
            {
                // The child row is fetched only after the parent has loaded, since its query needs
                // the parent ID.
                Fill(@"SELECT * FROM " + CHILD_TABLE_NAME + " WHERE gate_event_expression_id = " + ID, CHILD_TABLE_NAME);
                if (IsDerivedTableEmpty(CHILD_TABLE_NAME))
                {
                    // When no child row exists, the link column is still set to the parent ID, so
                    // the child's values sit next to a row that refers to the parent.
                    SetInteger(CHILD_TABLE_NAME, "gate_event_expression_id", ID);
                }
            }
            base.OnLoaded(strLoadedTableName);
        }
    }
}
