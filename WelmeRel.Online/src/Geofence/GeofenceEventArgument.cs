using System;
using Privitix.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Event;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Geofence.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Geofence
{
    /// <summary>
    /// Helper class for geofences in WelmeRel Server.
    /// An event argument subclass that represents a GeofenceAction type of argument.
    /// This class is used by other classes to represent an action that was done
    /// in a geofence. E.g. when a rule is triggered by a geofence.
    /// </summary>
    public class GeofenceEventArgument : EventArgumentWriter
    {
        /// <summary>
        /// Null after the parameterless constructor until LoadByID runs; GeofenceID and Action
        /// throw until then.
        /// </summary>
        private GeofenceEventArgumentBuilder m_Builder;

        public GeofenceEventArgument()
        {
        }

        #region Constructor

        /// <summary>
        /// Create GeofenceEventArgument
        /// </summary>
        /// <param name="strDescription">String containing enough information
        /// for the GetHashCode() return the same value if two GeofenceEventArgument objects
        /// represent the same thing,/BR>
        /// E.g. "myGeofence" would be enough to use</param>
        /// <param name="iGeofenceID">ID identifying the geofence.</param>
        /// <param name="strGeofenceName">If known pass in the geofence name, else
        /// then an empty string is OK.</param>
        /// <param name="action">The action that triggered the geofence.</param>
        public GeofenceEventArgument( String strDescription, int iGeofenceID, string strGeofenceName, GeofenceAction action): base(strDescription)
        {
            m_Builder = new GeofenceEventArgumentBuilder( iGeofenceID, action );
            // The geofence name is stored as the argument's value; an empty string is accepted.
            this.Value = strGeofenceName;
            // Example: an action named Enter gives the key "GF_ACTION_ENTER".
            this.LocalizationKey = "GF_ACTION_" + action.ToString().ToUpper();
        }

        /// <summary>
        /// Create GeofenceEventArgument
        /// </summary>
        /// <param name="strDescription">String containing enough information
        /// for the GetHashCode() return the same value if two GeofenceEventArgument objects
        /// represent the same thing,/BR>
        /// E.g. "myGeofence" would be enough to use</param>
        /// <param name="geofence">Geofence instance. 
        /// </param>
        /// <param name="action">The action that triggered the geofence.</param>
        public GeofenceEventArgument( String strDescription, Geofence geofence, GeofenceAction action ) :
            this(strDescription, geofence.ID, geofence.Name, action)
        {
        }
        #endregion


        #region Published API

        /// <summary>
        /// Find out the ID of the Geofence represented by this argument.
        /// </summary>
        public int GeofenceID
        {
            get { return m_Builder.GeofenceID; }
            set { m_Builder.GeofenceID = value; }
        }

        /// <summary>
        /// Find out what caused the geofence to trigger this argument, enter or leave.
        /// </summary>
        public GeofenceAction Action
        {
            get { return m_Builder.Action; }
            set { m_Builder.Action = value; }
        }

        #endregion

        #region Overrides from EventArgumentWriter/ EventArgument

        /// <summary>
        /// Only creates a DAO when none is set, so a DAO already assigned is kept.
        /// </summary>
        protected override void SetDAO()
        {
            if (null == this.DaoBaseObject)
            {
                this.SetDaoObject(WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetGeofenceEventArgumentDAO());
            }
        }
        protected GeofenceEventArgumentDAOSQL DAO
        {
            get
            {
                return this.BaseDAO as GeofenceEventArgumentDAOSQL;
            }
        }

        public override void LoadByID(int iID)
        {
            base.LoadByID(iID);

            // Rebuilt from the loaded row, replacing any values set before loading.
            m_Builder = new GeofenceEventArgumentBuilder(this.DAO.GeofenceID, this.DAO.Action);
        }

        /// <summary>
        /// Update DB with new values in the object.
        /// </summary>
        public override void Update()
        {
            // Copied to the DAO before base.Update so the new values go out in the same save.
            this.DAO.GeofenceID = m_Builder.GeofenceID;
            this.DAO.Action = m_Builder.Action;

            base.Update();
        }
        #endregion

        #region Internal Classes

        /// <summary>
        /// Represent the inner values in the argument.
        /// The builder class is "writable", e.g not immutable.
        /// </summary>
        class GeofenceEventArgumentBuilder
        {
            int m_iGeofenceID;
            GeofenceAction m_action;

            /// <summary>
            /// Create a builder based on the arguments.
            /// </summary>
            public GeofenceEventArgumentBuilder(int iGeofenceID, GeofenceAction action)
            {
                m_iGeofenceID = iGeofenceID;
                m_action = action;
            }

            public int GeofenceID
            {
                get { 
                    return m_iGeofenceID; 
                }

                set {
                    m_iGeofenceID = value;
                }
            }

            public GeofenceAction Action
            {
                get { 
                    return m_action; 
                }

                set {
                    m_action = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// Two arguments are equal when both geofence ID and Description match; action and name are
        /// ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool bRetVal = false;
            GeofenceEventArgument geoArg = obj as GeofenceEventArgument;
            if (null != geoArg)
            {
                bRetVal = (geoArg.GeofenceID == this.GeofenceID && geoArg.Description == this.Description );
            }

            return bRetVal;
        }

        public override int GetHashCode()
        {
            // Example: ID 12 and description "myGeofence" hash the string "12myGeofence". Joining
            // without a separator lets ID 1 with "2a" and ID 12 with "a" share a hash; Equals
            // still tells them apart.
            String strHash = this.GeofenceID.ToString() + this.Description;
            return strHash.GetHashCode();
        }
    } // End of class
}
