/*
 * Builds the script's session object from the current user and an optional linked user. If the
 * current user is a driver, that user becomes both user and driver, and the linked user becomes
 * the vehicle. Otherwise the current user becomes user and vehicle, and the linked user becomes
 * the driver. A missing linked user leaves its slot null. The four-argument constructor always
 * creates the directory wrapper. The parameterless one leaves every field null.
 */
using WelmeRel.Online.Geofence;
using WelmeRel.Online.Directory;
using Jint.Native;
using WelmeRel.Online.Event;
using Privitix.Geo;
using Privitix.Directory;
using Privitix.Message;
using Privitix.DAO;
	
namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("session")]
	[EditorDescription("Session data")]
    public class SessionExposable : Exposable
	{
		#region Member declarations
		private DirectoryExposable m_directory;
		private UserExposable m_user = null;
		private DriverWithLessInfoExposable m_driver = null;
		private UserWithLessInfoExposable m_vehicle = null;
		#endregion
		
		#region Constructors
		public SessionExposable()
		{}

		public SessionExposable(GateUser user, GateUser childUser, IGlobal global, int iApplicationID)
		{
			// With a null user, user, driver and vehicle all stay null, but the directory is still
			// created below.
			if (user != null)
			{
				if(user.IsDriver)
				{
					// For example, if a driver is currently assigned to a vehicle, childUser is
					// that vehicle. If childUser is null, vehicle stays null.
					m_vehicle = childUser != null ? new UserWithLessInfoExposable( childUser.ToBag(), iApplicationID, global) : null;
					m_driver = new DriverWithLessInfoExposable(user.ToBag(), iApplicationID, global);
					// user and driver point to the same object, so session.user === session.driver
					// in the script.
					m_user = m_driver;
				}
				else
				{
					m_driver = childUser != null ? new DriverWithLessInfoExposable( childUser.ToBag(), iApplicationID, global) : null;
					m_vehicle = new UserWithLessInfoExposable(user.ToBag(), iApplicationID, global);
					// user and vehicle point to the same object, so session.user ===
					// session.vehicle in the script.
					m_user = m_vehicle;
				}
			}
						
			// Create exposables.
			m_directory = new DirectoryExposable(iApplicationID, global);
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets the current user.
		/// </summary>
		[EditorDescription("Current user for which the script is executed")]
        public UserExposable user
		{
			get
			{
				return m_user;
			}
		}

        /// <summary>
        /// Gets the vehicle associated to a driver, same as user.
        /// </summary>
        [EditorDescription("If the user is a vehicle, same as user.\r\nIf the user is a driver, vehicle currently associated to the driver.")]
		public  UserWithLessInfoExposable vehicle
		{
			get
			{
				return m_vehicle;
			}
		}

		/// <summary>
		/// Gets the current driver, same as user.
		/// </summary>
		[EditorDescription("If the user is a driver, same as user.\r\nIf the user is a vehicle, driver currently associated to the vehicle.")]
		public DriverWithLessInfoExposable driver
		{
			get
			{
				return m_driver;
			}
		}

		[EditorDescription("session.directory")]
		public DirectoryExposable directory
		{
			get
			{
				return m_directory;
			}
		}
		#endregion

		
		[HiddenFromEditor]
		public override string toJSON()
		{
			// Serializing the session object is not meaningful, and we do not want to accidentally leak the session
			return null;
		}
	}
}
