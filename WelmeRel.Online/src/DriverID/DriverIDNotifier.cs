/*
 * Turns the driver login from DriverIDExpression into virtual-track notifications for the driver
 * user. Live messages also keep the driver_id_status row for the vehicle current and copy the
 * vehicle's position onto the driver. Every entry point first reads DRIVER_USER_ID and LOGIN_KIND
 * through the context's template resolver into ChildUserID and Kind before the base class runs.
 * Notify writes the status row, NotifyPending only updates the position, and NotifyEnd deletes the
 * row. Users flagged as drivers are skipped throughout.
 */
using System.Collections.Generic;
using Privitix.Text;
using Privitix.Reflection;
using WelmeRel.Online.DriverID.DAO;
using NLog;
using System;
using WelmeRel.Online.Notification;
using WelmeRel.Online.VirtualTrack;

namespace WelmeRel.Online.DriverID
{
    /// <summary>
    /// Represents a driver ID notifier.
    /// </summary>    
    [Loadable(Description = "Driver ID notifier", Installable = true)]
    public class DriverIDNotifier : VirtualTrackNotifier
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Cached so that repeated notifications for the same driver skip reloading the user.
        /// </summary>
        private GateUser m_driverUser = null;
        /// <summary>
        /// Status row from the last set, reused by NotifyEnd when it belongs to the same vehicle.
        /// </summary>
        private DriverIDStatusWriter m_driverInfo = null;        

        /// <summary>
        /// Constructs a new driver ID notifier.
        /// </summary>        
        public DriverIDNotifier()
        {
            SetDaoObject(new DriverIDNotifierDAO());
        }

        /// <summary>
        /// Gets the type name of this notifier.
        /// </summary>        
        public override string NotifierTypeName
        {            
            get { return "NOTIFIER_TYPE_NAME_DRIVER_ID"; }
        }

        /// <summary>
        /// Gets the ASCX file path of the control for this notifier.
        /// </summary>
        public override string VirtualASCXFilePath
        {
            get { return "~/WebControls/DriverID/DriverIDNotifierControl.ascx"; }
        }

        /// <summary>
        /// Gets the track category ID.
        /// </summary>
        protected override string TrackCategoryID
        {
            get { return "_driver"; }
            // The setter ignores values, so the category stays "_driver".
            set { }
        }


        /// <summary>
        /// Gets the variables that this notifier depends on.
        /// </summary>
        public override List<TemplateVariable> VariableDependencies
        {
            get
            {
                // A new empty list each time, so this notifier declares no variable dependencies.
                return new List<TemplateVariable>();
            }
        }

        
        /// <summary>
        /// Notifies upon the first match of the message.
        /// </summary>
        /// <param name="context">Notification context</param>
        public override void Notify(NotificationContext context)
        {
            if (context.Evaluator.RuleContext.GateUser.IsDriver)
                return;
            
            // Pending is false, so a live message also writes the vehicle-to-driver status row
            // before the base notification.
            m_Notify(context, false);

            base.Notify(context);            
        }

        /// <summary>
        /// Pre-notifies the message.
        /// </summary>
        /// <param name="context">Notification context.</param>
        /// <returns>Notify mode of none.</returns>
        public override NotifyMode NotifyPending(NotificationContext context)
        {
            if (context.Evaluator.RuleContext.GateUser.IsDriver)
                return NotifyMode.None;

            // Pending only refreshes the driver's position; the status row is written on Notify.
            // The method always returns None.
            m_Notify(context, true);

            base.NotifyPending(context);

            return NotifyMode.None;
        }

        /// <summary>
        /// Prepares the notifier for an end notification.
        /// </summary>
        /// <param name="context">Notification context</param>
        public override void NotifyEnd(NotificationContext context)
        {
            if (context.Evaluator.RuleContext.GateUser.IsDriver)
                return;

            int iParentUserID = context.Evaluator.RuleContext.GateUser.ID;

            // Read before the base end call so it closes the track for the right driver and login
            // kind.
            ChildUserID = Convert.ToInt32(m_ResolveVariable(context, "DRIVER_USER_ID"));
            Kind = (VirtualTrackKind)Convert.ToInt32(m_ResolveVariable(context, "LOGIN_KIND"));

            if (context.Evaluator.RuleContext.LiveMessage)
            {
                m_UnsetDriverIDStatus(context,iParentUserID);
            }

            base.NotifyEnd(context);            
        }

        /// <summary>
        /// Notifies in a historical context.
        /// </summary>
        /// <param name="context">Historical notification context.</param>
        public override void NotifyHistory(NotificationContext context)
        {
            if (context.Evaluator.RuleContext.GateUser.IsDriver)
                return;

            ChildUserID = Convert.ToInt32(m_ResolveVariable(context, "DRIVER_USER_ID"));
            Kind = (VirtualTrackKind)Convert.ToInt32(m_ResolveVariable(context, "LOGIN_KIND"));

            // Resolve returns "-1" with no driver loaded, and a missing variable converts to 0, so
            // both skip the base history call.
            if( ChildUserID > 0 )
            {
                base.NotifyHistory(context);
            }
        }

        private void m_Notify(NotificationContext context, bool bPending)
        {
            if (context.Evaluator.RuleContext.LiveMessage)
            {
                int iParentUserID = context.Evaluator.RuleContext.GateUser.ID;

                // Convert.ToInt32 turns a null string into 0, so an unresolved variable means no
                // driver.
                ChildUserID = Convert.ToInt32(m_ResolveVariable(context, "DRIVER_USER_ID"));
                Kind = (VirtualTrackKind)Convert.ToInt32(m_ResolveVariable(context, "LOGIN_KIND"));

                m_UpdateDriverUser(context);

                if (!bPending) 
                {
                    m_SetDriverIDStatus(context, iParentUserID, ChildUserID);        
                }                
            }            
        }

        private string m_ResolveVariable(NotificationContext context, string strName)
        {
            TemplateVariable variable = context.TemplateResolver.Resolve(null, strName);
            // Null when the resolver does not know the variable.
            return (variable != null) ? variable.Value : null;
        }

        private void m_UpdateDriverUser(NotificationContext context)
        {
            // Only a valid track point and a known driver lead to an update; the driver takes the
            // vehicle's position and the current UTC time as its device activity.
            if (context.GateMessage.TrackPoint != null
                && context.GateMessage.TrackPoint.Valid
                && ChildUserID > 0)
            {
                if (m_driverUser == null || m_driverUser.ID != ChildUserID)
                {
                    m_driverUser = new GateUser();
                    m_driverUser.LoadByID(ChildUserID);
                }

                m_driverUser.TrackPoint = context.GateMessage.TrackPoint;
                m_driverUser.DeviceActivity = DateTime.UtcNow;
                m_driverUser.Update();
            }
        }

        private void m_SetDriverIDStatus(NotificationContext context, int iParentUserID, int iChildUserID)
        {
            // Loads the vehicle's row, or starts one for it when none exists, and then saves this
            // driver as its child.
            m_driverInfo = new DriverIDStatusWriter();
            m_driverInfo.LoadByParentUserID(iParentUserID);
            m_driverInfo.ChildUserID = iChildUserID;

            m_driverInfo.Update();
        }

        private void m_UnsetDriverIDStatus(NotificationContext context, int iParentUserID)
        {
            if (m_driverInfo == null || m_driverInfo.ParentUserID != iParentUserID)
            {
                m_driverInfo = new DriverIDStatusWriter();
                m_driverInfo.LoadByParentUserID(iParentUserID);
            }

            // A positive ID means a stored row was found; otherwise there is nothing to delete.
            if (m_driverInfo.ID > 0)
            {
                m_driverInfo.Remove();
                m_driverInfo.Update();
            }
        }
    }
}
