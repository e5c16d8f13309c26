using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// This class is used to read Device Defintion Mappers from the database.
	/// </summary>
	public class DeviceDefinitionMapperReader : BOReaderBase
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceDefinitionMapperReader()
		{
			// The DAO property casts this object, so it must stay a
			// DeviceDefinitionMapperReaderDAOSQL.
			this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetDeviceDefinitionMapperReaderDAO();
		}

		/// <summary>
		/// Get a MessageFieldDictionary by device definition database identifier.
		/// </summary>
		/// <param name="iDeviceDefinitionID"></param>
		/// <returns></returns>
		public IEnumerable<DeviceDefinitionMapperBag> GetByDeviceDefinition(int iDeviceDefinitionID)
		{
			return this.DAO.GetByDeviceDefinition(iDeviceDefinitionID);
		}

		/// <summary>
		/// Returns a list of DeviceDefinitionMapperBag objects where all matche teh deviceDefinitionID and all
		/// mappers are either defined in the application or any application set, e.g. source = 0
		/// </summary>
		/// <param name="iDeviceDefinitionID"></param>
		/// <param name="iApplicationID">Application. 0 is the application Set</param>
		/// <returns></returns>
		public IEnumerable<DeviceDefinitionMapperBag> GetByDeviceDefinitionAndApplication(int iDeviceDefinitionID,
			int iApplicationID)
		{
			// Per the summary, application 0 stands for the application set, so the result mixes
			// mappers of the given application with set-wide ones.
			return this.DAO.GetByDeviceDefinitionAndApplication(iDeviceDefinitionID, iApplicationID);
		}

		/// <summary>
		/// Returns a list of DeviceDefinition bags that are used for a specific OutField
		/// </summary>
		/// <param name="iOutFieldID"></param>
		/// <returns></returns>
		public IEnumerable<DeviceDefinitionMapperBag> GetByOutFieldID(int iOutFieldID)
		{
			// Lists every mapper bag whose output is the given field, useful to find what a field
			// change affects.
			return this.DAO.GetByOutFieldID(iOutFieldID);
		}

		/// <summary>
		/// Gets the Device definition mapper database access object.
		/// </summary>
		protected DeviceDefinitionMapperReaderDAOSQL DAO
		{
			get
			{
				// This cast fails if DaoBaseObject is replaced with a DAO of another type.
				return (DeviceDefinitionMapperReaderDAOSQL) this.DaoBaseObject;
			}
		}
	}
}
