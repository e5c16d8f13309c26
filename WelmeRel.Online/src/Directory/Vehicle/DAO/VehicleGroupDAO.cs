using Privitix.Directory.DAO;
using Privitix.DAO;


namespace WelmeRel.Online.Directory.Vehicle.DAO
{
    #region VehicleGroupDAO
    /// <summary>
    /// Defines the basic behavior of a VehicleGroup
    /// </summary>
    public abstract class VehicleGroupDAOSQL : GroupDAOSQL
    {
        /// <summary>
        /// This logger is not used in the shown code.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Instantiates a new instance of VehicleGroupDAO
        /// </summary>
        public VehicleGroupDAOSQL()
            : base()
        { }
    }
    #endregion //VehicleGroupDAO

    
    /// <summary>
    /// Defines a DAO for working with a GateGroup
    /// </summary>
    public class VehicleGroupDAOMSSQL : VehicleGroupDAOSQL
    {
        
        /// <summary>
        /// Instantiates a new instance of VehicleGroupDAOMSSQL
        /// </summary>
        public VehicleGroupDAOMSSQL() : 
            base()            
        { }

        /// <summary>
        /// Gets or sets a <see cref="bool"/> indicating whether the
        /// group is public or not
        /// </summary>
        public override bool IsPublic
        {
            get
            {
                // The MS SQL schema stores the public state in the "public_flag" column, which is
                // why this override exists.
                return GetBool("public_flag");
            }
            set
            {
                SetBool("public_flag", value);
            }
        }
    }

    /// <summary>
    /// Defines a DAO for working with a GateGroup
    /// </summary>
    public class VehicleGroupDAOMySQL : VehicleGroupDAOSQL
    {
        /// <summary>
        /// Instantiates a new instance of VehicleGroupDAOMySQL
        /// </summary>
        public VehicleGroupDAOMySQL() :
            base()
        { }
    }
}
