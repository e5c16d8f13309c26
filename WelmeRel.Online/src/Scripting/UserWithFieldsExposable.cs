using Privitix.Directory;
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Script-facing user that can also write custom field values, not only read them.
	/// </summary>
	public class UserWithFieldsExposable : UserExposable
	{
		#region constructors
		/// <summary>
		/// constructor for creating user for user case
		/// </summary>
		public UserWithFieldsExposable(WelmeRel.Online.Directory.Net.UserDataBag udb, int iApplicationID, Jint.Native.IGlobal global)
			: base(udb, iApplicationID, global)
		{

		}

		public UserWithFieldsExposable(WelmeRel.Online.Directory.GateUserBag user, int iApplicationID, Jint.Native.IGlobal global)
			: base(user, iApplicationID, global)
		{
		}
		#endregion

		#region Public exposables

		[HiddenFromEditor("_EditCustomField")]
		[EditorDescription("Sets the value of the custom field by label, if a field with the specified label exists.")]
		public virtual void setCustomFieldValue(string strLabel, string strValue)
		{					
			// Retrieve the application id of the current user
			int iApplicationID = Session.CurrentSession.ApplicationID;

			// Get static and dynamic custom field value objects for the user
			CustomFieldValueReader reader = new CustomFieldValueReader();
			// Only existing values for this user are read here; a label with no stored value falls
			// through to the designer lookup below.
			System.Collections.Generic.IEnumerable<CustomFieldValueBag> items = reader.GetCustomFieldValueByObjectIDAndNamespace(_user.Id, UserCustomFieldNamespace);

			// -1 marks "no existing value", so an existing value updates that row and otherwise a
			// new one is built from the designer.
			int iCustomFieldValueID = -1;

			// Find the specific custom field
			foreach (CustomFieldValueBag item in items)
			{
				// Labels match exactly and case-sensitively; with duplicate labels the first one
				// wins.
				if (item.FieldLabel == strLabel)
				{
					iCustomFieldValueID = item.ID;
					break;
				}
			}

			// Writer holding the existing or the new value (depending on whether the value was found or not)
			CustomFieldValueWriter writer = new CustomFieldValueWriter();

			if (iCustomFieldValueID != -1)
			{
				// Load the value
				writer.LoadByID(iCustomFieldValueID);
			}
			else
			{
				// Get designers for the current application and module
				CustomFieldDesignerWriter designerWriter = new CustomFieldDesignerWriter();
				// Uses the session's application, not _iApplicationID, so the designer comes from
				// the caller's current application.
				designerWriter.LoadByApplicationIDAndNamespace(iApplicationID, UserCustomFieldNamespace);

				// No designers found
				if (designerWriter.ID <= 0)
					return;

				// Find the specific item within the designer with the corresponding label
				CustomFieldDesignerItemWriter itemWriter = new CustomFieldDesignerItemWriter();
				// Each missing link (designer, designer item, template item) makes the call return
				// silently, and the script gets no error.
				itemWriter.LoadByLabelAndDesignerID(strLabel, designerWriter.ID);

				// No designer item found
				if (itemWriter.ID <= 0)
					return;

				// Find the corresponding template item
				CustomFieldTemplateItemReader templateItemReader = new CustomFieldTemplateItemReader();
				CustomFieldTemplateItemWriter templateItemWriter = new CustomFieldTemplateItemWriter();

				// Only the first affected template item is used; the loop exists just to take the
				// first element of the sequence.
				foreach (int iTemplateItemID in templateItemReader.GetAffectedTemplateItems(new int[] { itemWriter.ID }))
				{
					templateItemWriter.LoadByID(iTemplateItemID);
					break;
				}

				// No corresponding template item found, should not happen but to be safe we check
				if (templateItemWriter.ID <= 0)
					return;

				// Load values
				writer.Namespace = UserCustomFieldNamespace;
				// A new value row needs namespace, owner and template item before Update can
				// insert it.
				writer.ObjectID = _user.Id;
				writer.TemplateItemID = templateItemWriter.ID;
			}

			// Update value
			writer.Value = strValue;
			writer.Update(false);

			// The cache is refreshed after the database write so later getCustomFieldValue reads
			// see the new value.
			CustomFieldValueCache.GetCache().UpdateCustomFieldValue(iApplicationID, _user.Id, UserCustomFieldNamespace, strLabel, strValue);

			// In the service process the in-memory user store keeps its own copy of the field and
			// has to be updated as well.
			if (GateApplication.IsService)
			{
				CustomFieldTemplateItemWriter ctiw = new CustomFieldTemplateItemWriter();
				ctiw.LoadByID(writer.TemplateItemID);

				// The store keys custom fields by label followed by the designer item id, e.g.
				// label "Plate" with item 42 gives "Plate42".
				var fieldID = strLabel + ctiw.DesignerItemID;

				var store = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance();
				// The store entry is assumed to exist for this user id; the result is used without
				// a null check.
				var dataBag = store.GetByID(_user.Id);
				dataBag.UpdateCustomField(fieldID, strValue);

				store.UpdateStaticData(dataBag.GetStaticBag());
			}
		}
	#endregion
	}
}
