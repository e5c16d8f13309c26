/*
 * Writes one parsed point as a location and records its import reference. It chooses between
 * insert and update by the import_ref entry for the point's custom ID and application GUID. It
 * returns the ID of the updated location, or 0 when it inserted a new one.
 */
using Privitix.IO;
using System.Collections.Generic;
using WelmeRel.CustomFields;
using WelmeRel.Import;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.PointsOfInterest.Import
{
    public class POIManager
    {
        #region Methods

        public static long SaveBag(POICustomFieldManager cfm, ImportRefReader refReader, LocationReader locReader, PointOfInterestBag poiBag, int iCategoryID, string strApplicationGuid)
        {
            long locPOIID = 0;
            ImportRefBag impRefBag = refReader.GetByCustomIDAndApplicationGuid(typeof(Location).FullName, poiBag.CustomID, strApplicationGuid);

			ImportRefWriter refWriter = new ImportRefWriter(strApplicationGuid);

            //Update
            if (impRefBag.RefID > 0)
            {
                //Validate that this record exists
                Location location = locReader.GetByID(impRefBag.RefID);

                // A reference pointing to a deleted location is removed, and the point is inserted
                // as new.
                if (location != null)
                {
                    locPOIID = impRefBag.RefID;

                    //If you update and keep the same category, VDIR has a
                    //bug making it not update objects in virtual directory.
                    iCategoryID = 0;
                }
                else
                {
                    //Clean up, otherwise we may save the same CustomID more than once.
                    refWriter.Remove(impRefBag.RefID, impRefBag.RefBOType);
                }
            }

            //Save
            string strLabel = !string.IsNullOrEmpty(poiBag.Description) ? (poiBag.Description.Length > 128 ? poiBag.Description.Substring(0, 128) : poiBag.Description) : poiBag.Description;
            // The label above keeps the first 128 characters of the description, so a
            // 200-character description is cut to 128. A null or empty description passes through
            // unchanged.
            LocationWriter locWriter = new LocationWriter();

            // Position takes longitude before latitude. ID 0 means a new location, and category 0
            // is sent on updates.
            Location newLocation = new Location(locPOIID, new Position(poiBag.Longitude, poiBag.Latitude),
                        null, null, null, null, null, null, poiBag.PointOfInterest, null, null, poiBag.PointOfInterest,
                        strLabel, iCategoryID);

            Location savedLoc = locWriter.Save(newLocation);
             
            // Custom fields are written only when a template manager was passed, and only for keys
            // matching a template item label. Other keys are ignored.
            if (cfm!= null)
            {
                foreach (KeyValuePair<string, string> item in poiBag.customFields)
                {
                    CustomFieldTemplateItemWriter cfl =  cfm.GetTemplateItemByLabel(item.Key);
                    if (cfl.ID > 0)
                    {
                        cfm.SaveValue(new CustomFieldValueBag(cfl.ID, (int)savedLoc.ID, item.Value));
                    }
                }
            }
             


            // The reference is saved after every save, new or updated, under the saved location's
            // ID. The next import with the same custom ID and GUID then updates that location.
            refWriter.Save(savedLoc.ID, typeof(Location).ToString(), poiBag.CustomID);

            return locPOIID;
        }

        #endregion
    }
}
