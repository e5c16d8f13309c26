/*
 * Links a location category to an application, given the template GUIDs of both. Both templates
 * are looked up, and the category behind the asker template is loaded. That category's
 * ApplicationID is set to the required template's object ID and saved. Returns false when no such
 * category can be loaded.
 */
namespace WelmeRel.PointsOfInterest
{
	using Privitix;
	using Privitix.DAO;
	using Privitix.Archiving;
	using Privitix.Templating;

    public class LocationCategoryApplicationGuidResolver : BOType, IGuidResolver
    {
        #region IGuidResolver Members

        public System.Guid RequiredGuid { get; set; }

        public System.Guid AskerGuid { get; set; }

        public bool Resolve()
        {
            var templateManager = new TemplateManager();
            var requiredTemplate = templateManager.GetTemplateByGuid(RequiredGuid);

            var askerTemplate = templateManager.GetTemplateByGuid(AskerGuid);
            
            var writer = (LocationCategoryWriter)LocationCategoryWriter.CreateObject(typeof(LocationCategoryWriter).FullName);
            // A failed load is not reported by the exception; the ID check below detects it
            // instead.
            try { writer.LoadByID(askerTemplate.ObjectID); }
            catch (Privitix.DAO.NotFoundException) { }

            if (writer.ID > 0)
            {
                writer.ApplicationID = requiredTemplate.ObjectID;
                writer.Update();
                return true;
            }
            else
                return false;

        }

        #endregion
    }
}
