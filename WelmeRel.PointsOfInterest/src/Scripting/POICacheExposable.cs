/*
 * Exposes a poi object to scripts. Its find method picks a category by name from the list given at
 * construction and searches the shared POI cache around a position within that category. Each hit
 * is wrapped as a PointOfInterestExposable bound to the same script global and application ID.
 */
using System;
using System.Collections.Generic;

using Jint.Native;

using Privitix.Geo;
using Privitix.Collections;

using WelmeRel.Online.Scripting;

namespace WelmeRel.PointsOfInterest.Scripting
{
	[TopEditorObject("poi")]
	[EditorDescription("Poi methods")]
	public class POICacheExposable : Exposable
	{
		private Jint.Native.IGlobal m_global;
		List<LocationCategoryBag> m_listCategories;
		int m_iApplicationID;

		public POICacheExposable(Jint.Native.IGlobal global, int iApplicationID, List<LocationCategoryBag> listCategories)
		{
			m_global = global;
			m_listCategories = listCategories;
			m_iApplicationID = iApplicationID;
		}

		[EditorDescription("Finds Points of Interest by longitude, latitude,\r\ndistance tolerance in meters and category.\r\nIf no PointOfInterest or no category with the specified name is found, returns an empty array [].\r\nOtherwise, returns an array of POI objects in form {name: ... , description: ...}.\r\nPOI objects also contain the .getCustomFieldValues() method\r\nwhich returns an array of its custom field objects in form {name: ... , value: ...}. "
		                   , "<b>poi.find(longitude, latitude, distance, category)</b>\r\n\r\nFinds points of interest by longitude, latidude, distance tolerance in meters and category.\r\nIf no PointOfInterest or no category with the specified name is found, returns an empty array.\r\nOtherwise, returns an array of <i>PointOfInterest</i> objects.\r\n"
		                   , typeof(PointOfInterestExposable))]
		public JsArray find(double longitude, double latitude, double distance, string category)
		{
			// The name match ignores case, so a script asking for "Fuel" finds a category stored
			// as "fuel".
			LocationCategoryBag categoryBag = m_listCategories.Find(x => String.Compare(x.Name, category, true) == 0);
			int iCategoryID = categoryBag.ID;
			if (iCategoryID > 0)
			{
				// Position takes longitude first, matching the script argument order; the distance
				// is passed through unchanged.
				List<Location> list = POICache.GetCache().Find(new Position(longitude, latitude), distance, new int[] { iCategoryID });
				return CreateJsArray(list.ConvertAll(x => new PointOfInterestExposable(m_global, m_iApplicationID, x)), m_global);
			}
			// A category ID of zero or below skips the cache lookup.
			return CreateJsArray(null, m_global);
		}
			                   
		[WelmeRel.Online.Scripting.HiddenFromEditor()]
		public override string toJSON()
		{
			// Returns null, so this object has no JSON form; the attribute keeps the method out of
			// the editor.
			return null;
		}
	}
}
