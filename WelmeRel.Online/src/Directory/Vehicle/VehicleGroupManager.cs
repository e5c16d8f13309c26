using System;
using NLog;

using WelmeRel.Online.Directory.Vehicle;
using WelmeRel.Online.Directory.Security;
using Privitix.Directory.Security;


namespace WelmeRel.Online.Directory.Vehicle
{
    #region GateGroupManager
    /// <summary>
    /// Implement a <see cref="GateGroupManager"/> in order to be
    /// able to use the group features of Gate.
    /// </summary>
    /// <remarks>
    /// The <c>WelmeRel.Online.Directory.GateGroupManager</c>
    /// is the WebSite specific subclass of
    /// <c>Privitix.Directory.GateGroupManager</c> and
    /// should be used whenever possible.
    /// </remarks>
    public class VehicleGroupManager : GateGroupManager
    {
        /// <summary>
        /// Logs creation and any failure while loading groups.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Instantiates a new instance of <see cref="GateGroupManager"/>
        /// </summary>
        public VehicleGroupManager()
            : base()
        {
            m_nlog.Info("VehicleGroupManager created");
        }

        /// <summary>
        /// Loads all <see cref="VehicleGroup"/> objects associated with the current user.
        /// </summary>
        /// <param name="gateUser">The gate user whos group should be loaded</param>
        /// <returns>All <see cref="VehicleGroup"/> objects the user is a member of</returns>
        protected override GateGroupCollection LoadGateGroups(GateUser gateUser)
        {
            // Stays null only if construction throws, and in that case the exception propagates,
            // so a returned value is never null.
            VehicleGroupCollection vehicleGroups = null;

            // Load GateGroups
            try
            {
                // Using VehicleGroupCollection restricts loading to vehicle groups through its DAO
                // filter.
                vehicleGroups = new VehicleGroupCollection();
                vehicleGroups.LoadByUser(gateUser);
            }
            catch (Exception e)
            {
                m_nlog.ErrorException( e.GetType().ToString(), e);
                // "throw e" resets the exception's stack trace to this line. A bare "throw" would
                // keep the original trace.
                throw e;
            }
            return vehicleGroups;
        }

    }
    #endregion
}
