using System;
using Privitix.Message.DAO;
using Privitix.Serialization;
using Privitix.Message;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// This class represents all mappers between message fields in a device definition.
	/// </summary>
	[Serialize]
	public class DeviceDefinitionMapperCollection : MessageFieldDictionaryCollection
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DeviceDefinitionMapperCollection()
		    :
			base()
		{
			// The DAO comes from the shared factory, so the DAO property below can only cast it to
			// the SQL mapper collection type.
			this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetDeviceDefinitionMapperCollectionDAO());
		}

		/// <summary>
		/// Gets the DAO object for this class.
		/// </summary>
		protected override MessageFieldDictionaryCollectionDAOSQL DAO
		{
			get
			{
				// The cast holds only while the constructor's factory call returns a
				// DeviceDefinitionMapperCollectionDAOSQL.
				return (DeviceDefinitionMapperCollectionDAOSQL) this.DaoBaseObject;
			}
		}

		/// <summary>
		/// Gets the message field mapper type.
		/// </summary>
		/// <returns></returns>
		protected override Type GetItemType()
		{
			// Items loaded into this collection are created as DeviceDefinitionMapper.
			return typeof (DeviceDefinitionMapper);
		}
	}
}
