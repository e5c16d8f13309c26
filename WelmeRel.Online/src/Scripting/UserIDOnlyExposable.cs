using Privitix.Directory;
using WelmeRel.CustomFields;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Scripting class for user
	/// </summary>
	public class UserIDOnlyExposable : Exposable
	{
		#region constructor

		/// <summary>
		/// constructor for creating user for user case
		/// </summary>
		public UserIDOnlyExposable(int iUserID)
		{
			// This wrapper holds only the id, so every value is looked up through the cache on
			// demand.
			m_iUserID = iUserID;
		}

		#endregion

		#region Public exposables

		// membe variables
		protected int m_iUserID = -1;

		/// <summary>
		/// Retrieve the user id
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.Extern)]
		public int id
		{
			// -1 is the field initializer; the constructor always replaces it with the id it is
			// given.
			get { return m_iUserID; }
		}

		/// <summary>
		/// Returns the custom field value for a specific label.
		/// </summary>
		[HiddenFromEditor("_EditCustomField")]
		[EditorDescription("Returns the value of the custom field by label, if a field with the specified label exists.")]
		public string getCustomFieldValue(string strLabel)
		{
			// Retrieve the value from cache
			return CustomFieldValueCache.GetCache().GetCustomFieldValue(0, m_iUserID, "user", strLabel);
		}

		/// <summary>
		/// User JSON is not supported because external exposed class TopEditorObject.
		/// </summary>
		[HiddenFromEditor]
		public override string toJSON()
		{
			// Dummy implementation
			return null;
		}

		#endregion
	}
}
