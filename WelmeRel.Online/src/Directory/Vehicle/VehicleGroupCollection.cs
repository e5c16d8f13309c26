using System;
using Privitix.DAO;
using WelmeRel.Online.Directory.Vehicle.DAO;
using WelmeRel.Online.DAO;
using Privitix.Directory;
using Privitix.Directory.DAO;
using NLog;

namespace WelmeRel.Online.Directory.Vehicle
{
    /// <summary>
    /// Extends GateGroupCollection so that the DAO returned by
    /// GetVehicleGroupCollectionDAO is used instead of the default GateGroupCollectionDAO
    /// </summary>
    public class VehicleGroupCollection : GateGroupCollection
    {
        /// <summary>
        /// This logger is not used by the members shown.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region accessors

        /// <summary>
        /// The cast throws if a DAO of another type was set. The constructor sets the factory's
        /// vehicle group DAO, so the cast relies on that factory returning a
        /// VehicleGroupCollectionDAOSQL.
        /// </summary>
        private VehicleGroupCollectionDAOSQL m_VehicleGroupCollectionDAO
        {
            get
            {
                return (VehicleGroupCollectionDAOSQL)this.DaoBaseObject;
            }
        }

        #endregion //accessors



        /// <summary>
        /// Instantiates a new VehicleGroupCollection, which uses
        /// the DAO of type VehicleGroupCollectionDAOMSSQL
        /// </summary>
        public VehicleGroupCollection()
            : base()
        {
            // Replaces the DAO chosen by the base constructor, so loads go through the vehicle
            // group DAO and its type filter.
            GateDAOFactory daoFactory = GateDAOFactory.GetDAOFactory();
            SetDaoObject(daoFactory.GetVehicleGroupCollectionDAO());
        }

        ///<summary>
        ///The type of <see cref="GateGroup"/> class to use for the objects
        ///in the <see cref="GateGroupCollection"/>
        ///This invokes a call to GetDAOObject which should return BoTypeFilter values
        ///which describes which types of objects this class should load.
        ///</summary>
        ///<returns>
        ///Type. Runtime type info for the class used for the items in the collection
        ///</returns>
        protected override Type GetItemType()
        {
            // Items are created as VehicleGroup rather than plain GateGroup.
            return typeof(VehicleGroup);
        }
    }
}
