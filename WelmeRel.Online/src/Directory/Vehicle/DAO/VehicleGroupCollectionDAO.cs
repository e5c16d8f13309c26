using System;
using Privitix.Directory.DAO;
using Privitix.Message;
using Privitix.Message.DAO;
using Privitix.DAO;


namespace WelmeRel.Online.Directory.Vehicle.DAO
{
    #region VehicleGroupCollectionDAO
    /// <summary>
    /// Defines the basic behavior of a VehicleGroupCollection
    /// </summary>    
    public abstract class VehicleGroupCollectionDAOSQL : GroupCollectionDAOSQL
    {
        /// <summary>
        /// Instantiates a new VehicleGroupCollectionDAO
        /// </summary>
        public VehicleGroupCollectionDAOSQL()
            : base()
        {
            // Loads only rows whose business-object type is this name. Renaming the type without
            // changing this string would make collections load empty.
            string[] filter = new string[] { "WelmeRel.Online.VehicleGroup" };
            SetBOTypeFilter(filter);
        }
    }
    #endregion  //VehicleGroupCollectionDAO

    /// <summary>
    /// Defines a DAO for loading a various <see cref="VehicleGroup"/>.
    /// </summary>
    public class VehicleGroupCollectionDAOMSSQL : VehicleGroupCollectionDAOSQL
    {
        /// <summary>
        /// Instantiates a new VehicleGroupCollectionDAOMSSQL
        /// </summary>
        public VehicleGroupCollectionDAOMSSQL()
            : base()
        {
        }

        /// <summary>
        /// Returns the runtime type for VehicleGroupDAOMSSQL used
        /// when loading GateGroup objects 
        /// </summary>
        /// <returns></returns>
        protected override System.Type GetItemType()
        {
            // Each row is loaded through the MS SQL group DAO, which maps IsPublic to the
            // public_flag column.
            return typeof(VehicleGroupDAOMSSQL);
        }
    }

    /// <summary>
    /// Defines a DAO for loading a various <see cref="VehicleGroup"/>.
    /// </summary>
    public class VehicleGroupCollectionDAOMySQL : VehicleGroupCollectionDAOSQL
    {
        /// <summary>
        /// Instantiates a new VehicleGroupCollectionDAOMySQL
        /// </summary>
        public VehicleGroupCollectionDAOMySQL()
            : base()
        {
        }

        /// <summary>
        /// Returns the runtime type for VehicleGroupDAOMySQL used
        /// when loading GateGroup objects 
        /// </summary>
        /// <returns></returns>
        protected override System.Type GetItemType()
        {
            // The MySQL item DAO does not override IsPublic, so it keeps the base mapping.
            return typeof(VehicleGroupDAOMySQL);
        }
    }
}
