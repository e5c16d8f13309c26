/*
 * Custom-field batch update manager for users. When a batch completes, it writes each new value
 * into the user's cached data in UserDataStore and stores the resulting static data. A failed
 * batch does nothing here.
 */
using System.Collections.Generic;

using WelmeRel.CustomFields;
using WelmeRel.CustomFields.Managers;
using WelmeRel.CustomFields.Bags;
using WelmeRel.Online.Directory.Net;

namespace WelmeRel.Online.Batch
{
	public class UserCustomFieldBatchUpdateManager : CustomFieldBatchUpdateManager
	{
		public UserCustomFieldBatchUpdateManager(int iAppID) 
			: base(iAppID, "user")
		{
		}

		protected override void BatchUpdateCompleted(string strLabel, string strLabelDB, List<CustomFieldUpdateBag> lstCustomFields, int iDesignerItemID)
		{
            foreach (CustomFieldUpdateBag cfub in lstCustomFields)
            {
                // The stored label is the DB label followed by the designer item ID, so "cf_" with
                // item 42 gives "cf_42".
                string label = strLabelDB + iDesignerItemID;

                UserDataStore uds = UserDataStore.GetInstance();
                UserDataBag udb = uds.GetByID(cfub.ObjectID);
                // The value is read from the bag by the display label strLabel, not by the DB
                // label it is stored under.
                udb.UpdateCustomField(label, cfub.CustomFields[strLabel]);
                uds.UpdateStaticData(udb.GetStaticBag());
            }
		}

		protected override void BatchUpdateFailed(string strLabel, List<CustomFieldUpdateBag> lstCustomFields)
		{
			
		}
	}
}
