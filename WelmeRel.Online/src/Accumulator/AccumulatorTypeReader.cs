using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.Accumulator.DAO;
using Privitix.Message;
using Privitix.Directory;

namespace WelmeRel.Online.Accumulator
{
	public class AccumulatorTypeReader : BOReaderBase
	{
		#region Public functions
		public IEnumerable<AccumulatorType> GetByApplication(int iAppID)
		{
			return GetByApplication(iAppID, false);
		}

		public IEnumerable<AccumulatorType> GetAll()
		{
			return DAO.GetAll();
		}

		/// <summary>
		/// Gets the AccumulatorTypes in the specified application. If the application is not "0 / none" or does not include
		/// default types it will be included in the result
		/// </summary>
		/// <param name="iAppID"></param>
		/// <param name="bIncludeApp0"></param>
		/// <returns></returns>
		public IEnumerable<AccumulatorType> GetByApplication(int iAppID, bool bIncludeApp0)
		{
			return DAO.GetByApplication(iAppID, bIncludeApp0);
		}

		public IEnumerable<AccumulatorType> GetAccumulatorTypesForUsersInApp(int iAppID)
		{
			return DAO.GetAccumulatorTypesForUsersInApp(iAppID);
		}

		public IEnumerable<AccumulatorType> GetByName(string strName)
		{
			return DAO.GetByName(strName);
		}

		public IEnumerable<int> GetUserIDsByType(int iAccumulatorID)
		{
			return DAO.GetUserIDsByType(iAccumulatorID);
		}

		#endregion

		#region Protected functions

		/// <summary>
		/// The reader DAO is created on first use.
		/// </summary>
		protected virtual AccumulatorTypeReaderDAOSQL DAO
		{
			get
			{
				if (this.DaoBaseObject == null)
				{
					this.DaoBaseObject = new AccumulatorTypeReaderDAOSQL();
				}
				return (AccumulatorTypeReaderDAOSQL)DaoBaseObject;
			}
		}



		#endregion

		/// <summary>
		/// Filters out a specified source list of messasge fields to such that only accumulator 
		/// fields which corresponds to a built-in type or a type in the specified application are left
		/// </summary>
		/// <param name="sourceMessageFields"></param>
		/// <param name="iApplicationID"></param>
		/// <returns></returns>
		public static IEnumerable<MessageField> FilterAccumulatorFieldsByApp(IEnumerable<MessageField> sourceMessageFields, int iApplicationID)
		{
			List<AccumulatorType> lAccTypesByApp = null;
			MessageNamespace defaultOutmessageNamespace = MessageNamespace.GetDefaultNamespace();
			foreach (MessageField msgField in sourceMessageFields)
			{
				if (msgField.Kind == "accumulator" &&
					msgField.NamespaceId == defaultOutmessageNamespace.ID)
				{
					// Types are loaded only when the first accumulator field is seen, and only
					// once per enumeration.
					if( lAccTypesByApp == null)
					{
						lAccTypesByApp = new List<AccumulatorType>();
						AccumulatorTypeReader cAccTypeReaderByApp = new AccumulatorTypeReader();
						lAccTypesByApp.AddRange(cAccTypeReaderByApp.GetByApplication(0));
						lAccTypesByApp.AddRange(cAccTypeReaderByApp.GetByApplication(iApplicationID));
					}

					foreach (AccumulatorType cAccType in lAccTypesByApp)
					{
						// Reading MessageField can throw if a type's field cannot be found.
						if (cAccType.MessageField.ID == msgField.ID )
						{
							yield return msgField;								
							break;
						}
					}
				}
			}
		}
	}

}
