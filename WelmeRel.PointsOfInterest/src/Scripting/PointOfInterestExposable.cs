/*
 * Wraps one cached Location for scripts, giving its name and description. Custom field values come
 * from the shared custom field cache, keyed by application ID, location ID and the "poi" kind.
 */
using System.Collections.Generic;
using WelmeRel.Online.Scripting;
using Jint.Native;
using WelmeRel.CustomFields;
using Privitix.Collections;
using Privitix.Geo;

namespace WelmeRel.PointsOfInterest.Scripting
{
	[EditorDescription("POI data")]
	public class PointOfInterestExposable : Exposable
	{
		Location m_location;
		private Jint.Native.IGlobal m_global;
		int m_iApplicationID;

		public PointOfInterestExposable(IGlobal global, int iApplicationID, Location location)
		{
			m_location = location;
			m_iApplicationID = iApplicationID;
			m_global = global;
		}

		[EditorDescription("Name of the point of interest.")]
		public string name
		{
			// The name scripts see is the location's PointOfInterest field.
			get { return m_location.PointOfInterest; }
		}

		[EditorDescription("Decription of the point of interest.")]
		public string description
		{
			get { return m_location.Description; }
		}

		/// <summary>
		/// The long location ID is narrowed to int for the custom field cache calls.
		/// </summary>
		internal long ID
		{
			get { return m_location.ID; }
		}

		[EditorDescription("Returns an array of CustomFieldValue objects."
		                   , "Returns an array of <i>CustomFieldValue</i> objects."
		                   , typeof(CustomFieldValueExposable))]
		[HiddenFromEditor("_EditCustomField")]
		
		public JsArray getCustomFieldValues()
		{
			Dictionary<string, string> dic = CustomFieldValueCache.GetCache().GetCustomFieldValues(m_iApplicationID, (int)ID, "poi");
			// Each label in the dictionary becomes one CustomFieldValueExposable of label and
			// value; for example, two labels yield a two-element array.
			IEnumerable<CustomFieldValueExposable> cfvs = dic.Keys.ConvertAll(k => new CustomFieldValueExposable(k, dic[k]));
			return CreateJsArray(cfvs, m_global);
		}
		
		[EditorDescription("Returns the value of the custom field by label, if a field with the specified label exists.")]
		[HiddenFromEditor("_EditCustomField")]
		public string getCustomFieldValue(string strLabel)
		{
			// Looks up a single label directly instead of building the whole array.
			return CustomFieldValueCache.GetCache().GetCustomFieldValue(m_iApplicationID, (int)ID, "poi", strLabel);
		}
	}
}
