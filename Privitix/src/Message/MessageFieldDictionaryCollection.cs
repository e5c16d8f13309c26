using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Message.DAO;
using Privitix.Serialization;

namespace Privitix.Message
{
	/// <summary>
	/// The collection of message field dictionaries...
	/// </summary>
	[ Serialize ]
	public class MessageFieldDictionaryCollection : Privitix.DAO.BOList
	{
		/// <summary>
		/// Creates instance of MessageFieldDictionaryCollection
		/// </summary>
		public MessageFieldDictionaryCollection()
		{
			SetDaoObject(MessageDAOFactory.GetDAOFactory().GetMessageFieldDictionaryCollectionDAOSQL());
		}

		/// <summary>
		/// Load dictionaries that is linked to a certain group.
		/// </summary>
		/// <param name="group"></param>
		public void LoadByGroup( Group group )
		{
			// Only the group's ID is passed, so a null group throws before the DAO is called.
			DAO.LoadByGroup( group.ID );
		}

		/// <summary>
		/// Loads all dictionaries for which this user has participation in the group
		/// linked to the dictionary.
		/// </summary>
		/// <param name="iUserID"> User to use as filter criteria.</param>
		public void LoadByUserID(int iUserID)
		{
            // The filter is the user's membership in each dictionary's group, not ownership of the
            // dictionary.
            DAO.LoadByUserID(iUserID);
		}

		/// <summary>
		/// Loads all dictionaries for to which this input message is linked.
		/// </summary>
		/// <param name="type">Type of input message to be used as filter criteria.</param>
		public void LoadByType(Type type)
		{
            // Selects dictionaries linked to the given input message type.
            DAO.LoadByType(type);
		}


		/// <summary>
		/// Returns a reference to the Dictionary object at some position in the collection.
		/// </summary>
		/// <param name="index"></param>
		[ Serialize ]
		public override object this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		#region Internal helpers
		/// <summary>
		/// Return the MessageFieldDictionaryCollection DAO.
		/// </summary>
		protected virtual MessageFieldDictionaryCollectionDAOSQL DAO
		{
			get
			{
				return (MessageFieldDictionaryCollectionDAOSQL)DaoBaseObject;
			}
		}

		/// <summary>
		/// Return type of the MessageFieldDictionary.
		/// </summary>
		/// <returns></returns>
		protected override Type GetItemType()
		{
			// Tells the base list which business object type to create for each loaded row.
			return typeof (MessageFieldDictionary);
		}
		#endregion
	}
}
