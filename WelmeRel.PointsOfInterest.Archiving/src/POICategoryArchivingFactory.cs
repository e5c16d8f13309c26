/*
 * Declares archiving of location categories as templates and decides which categories a rule
 * covers. GetObjectIDs turns the rule's application tag keys into application IDs, loads every
 * location category, and keeps those that pass any of three IsInApplications checks for those
 * applications. ObjectTypes names the category writer type, and the POI factory inherits this
 * category selection.
 */
using WelmeRel.Archiving.Factories;
using WelmeRel.Archiving.Export;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.CustomFields;

namespace WelmeRel.PointsOfInterest.Archiving
{
    [Privitix.Reflection.LoadableAttribute(Description = "POI Category Archiving Factory", Installable = true)]
    public class POICategoryArchivingFactory : TemplateArchivingFactory
    {
        #region ArchivingFactory Overrides

        public override string DataDescription
        {
            get
            {
                return "POICategories";
            }
        }

        public override int ExecutionOrder
        {
            get
            {
                return 100;
            }
        }

        public override string FilePrefix
        {
            get
            {
                return "POICategory";
            }
        }

        public override string[] ObjectTypes
        {
            get
            {
                return new string[] { typeof(LocationCategoryWriter).FullName };
            }
        }

        protected override IEnumerable<int> GetObjectIDs(ArchivingRule rule)
        {
            List<int> applicationIDs = new List<int>(ApplicationTagReader.GetApplicationIDs(rule.ApplicationTags.Keys));

            // The three checks run in order with ||, so a category stops being tested at the first
            // check it passes. The result holds only category IDs, in the order the reader
            // returned the categories.
            return
                new List<LocationCategoryBag>(new LocationCategoryReader().GetCategories()).FindAll(delegate(LocationCategoryBag x)
                    {
                        return IsInApplications(applicationIDs, "_EditLocation", x.ID) ||
                            IsInApplications(applicationIDs, "_EditLocationCategory", x.ID) ||
                            IsInApplications(applicationIDs, "_ReadLocationCategory", x.ID);
                    }).ConvertAll<int>(delegate(LocationCategoryBag x) { return x.ID; });
        }
        #endregion
    }
}
