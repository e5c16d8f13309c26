using Privitix.DAO;
using WelmeRel.Online.Directory.DAO;

namespace WelmeRel.Online.Directory
{
	#region ApplicationDefinitionWriter
	
	/// <summary>
	/// Contains a list of ApplicationDefinitions programmatically
	/// and adds those to the same action.
	/// </summary>
	public class ApplicationDefinitionWriter : BOList
	{
		#region Constructors

		#region ApplicationDefinitionWriter

		/// <summary>
		/// Creates a new ApplicationDefinitionWriter.
		/// </summary>
		public ApplicationDefinitionWriter()
		{
			// The factory's writer DAO must be an ApplicationDefinitionWriterDAOSQL, or every DAO
			// access throws InvalidCastException.
			SetDaoObject((DAOBase)WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetApplicationDefinitionWriterDAO());
		}

		#endregion

		#endregion
		#region Methods - Public

		#region Add

		/// <summary>
		/// Adds an application definition to process.
		/// </summary>
		/// <param name="appDef">Application definition to process</param>
		public virtual void Add(ApplicationDefinition appDef)
		{
			// Install calls Load first and Update after Add.
			this.DAO.Add(appDef);
		}

		#endregion
		#region Load
		/// <summary>
		/// Loads all ApplicationDefinitions
		/// </summary>
		public virtual void Load()
		{
			this.DAO.Load();
		}
		#endregion
		#endregion
		#region Properties

		#region DAO

		/// <summary>
		/// Gets the ApplicationDefinitionWriterDAOSQL.
		/// </summary>
		protected virtual ApplicationDefinitionWriterDAOSQL DAO
		{
			get
			{
				// This is a hard cast of the object set in the constructor.
				return (ApplicationDefinitionWriterDAOSQL) this.DaoBaseObject;
			}
		}

		#endregion
		#endregion
		#region Methods - Protected

		/// <summary>
		/// Gets the type of the BO, with the Type of ApplicationDefinition.
		/// </summary>
		/// <returns>The type: Typeof(ApplicationDefinition)</returns>
		protected override System.Type GetItemType()
		{
			return typeof(ApplicationDefinition);
		}
		#endregion
	}
	#endregion
}
