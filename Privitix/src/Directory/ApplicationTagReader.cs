using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
    /// <summary>
    /// Reads application tags. The tags are defined in the site admin application; a Normal tag
    /// names its applications in tag_applications, the special tags name none and cover every
    /// application of one type instead (AllVehicleTracker the vehicle tracker applications,
    /// SiteAdmin the site admin application). Privileges on applications are checked per tag, so
    /// this class is the BO representation reader of those privileges.
    /// </summary>
    public class ApplicationTagReader : BOReaderBase, IBORepresentationReader, IBORepresentationReaderTypeProvider
    {
        /// <summary>
        /// BO type of the site admin application, whose applications the SiteAdmin tag covers.
        /// </summary>
        public const string SiteAdminBOType = "WelmeRel.SiteAdminApplication.SiteAdminApplication";

        /// <summary>
        /// BO type of the applications that the AllVehicleTracker tag covers.
        /// </summary>
        internal const string VehicleTrackerBOType = "WelmeRel.VehicleTracker.VehicleTrackerApplication";

        public ApplicationTagReader()
        {
            DaoBaseObject = DirDAOFactory.GetDAOFactory().GetApplicationTagReaderDAO();
        }

        /// <summary>
        /// All application tags of the application, special kinds included.
        /// </summary>
        public IEnumerable<ApplicationTag> GetByApplication(int iApplicationID)
        {
            return DAO.GetByApplication(iApplicationID);
        }

        /// <summary>
        /// The tags of kind AllVehicleTracker and SiteAdmin of the application.
        /// </summary>
        public IEnumerable<ApplicationTag> GetSpecialAppTagsByApplication(int iApplicationID)
        {
            return DAO.GetSpecialAppTagsByApplication(iApplicationID);
        }

        /// <summary>
        /// The tags of the application with the given IDs; IDs of other applications' tags give
        /// nothing.
        /// </summary>
        public IEnumerable<ApplicationTag> GetByApplicationAndApplicationTag(int iApplicationID, IEnumerable<int> iApplicationTagIDs)
        {
            List<int> lstTagIDs = new List<int>(iApplicationTagIDs);
            if (lstTagIDs.Count == 0)
                return new List<ApplicationTag>();
            return DAO.GetByApplicationAndIDs(iApplicationID, lstTagIDs);
        }

        /// <summary>
        /// IDs of the applications that the given tags cover, each once: the tagged applications
        /// of Normal tags, and every application of the covered type for the special tags.
        /// </summary>
        public static IEnumerable<int> GetApplicationIDs(IEnumerable<int> iApplicationTagIDs)
        {
            List<int> lstTagIDs = new List<int>(iApplicationTagIDs);
            List<int> lstApplicationIDs = new List<int>();
            if (lstTagIDs.Count == 0)
                return lstApplicationIDs;

            ApplicationTagReader reader = new ApplicationTagReader();
            foreach (ApplicationTag tag in new List<ApplicationTag>(reader.DAO.GetByIDs(lstTagIDs)))
            {
                foreach (int iApplicationID in GetApplicationIDs(tag))
                {
                    if (!lstApplicationIDs.Contains(iApplicationID))
                        lstApplicationIDs.Add(iApplicationID);
                }
            }
            return lstApplicationIDs;
        }

        /// <summary>
        /// IDs of the applications that one tag covers.
        /// </summary>
        internal static List<int> GetApplicationIDs(ApplicationTag tag)
        {
            string strCoveredBOType = GetCoveredBOType(tag.ApplicationTagKind);
            if (strCoveredBOType == null)
                return new List<int>(tag.ApplicationIDs);

            List<int> lstApplicationIDs = new List<int>();
            foreach (ApplicationBag app in new ApplicationReader().GetByBOType(strCoveredBOType))
                lstApplicationIDs.Add(app.ID);
            return lstApplicationIDs;
        }

        /// <summary>
        /// The application BO type that a special tag kind covers; null for Normal tags, which
        /// cover only their tagged applications.
        /// </summary>
        internal static string GetCoveredBOType(ApplicationTagKind kind)
        {
            switch (kind)
            {
                case ApplicationTagKind.AllVehicleTracker:
                    return VehicleTrackerBOType;
                case ApplicationTagKind.SiteAdmin:
                    return SiteAdminBOType;
                default:
                    return null;
            }
        }

        internal ApplicationTagReaderDAO DAO
        {
            get { return (ApplicationTagReaderDAO)DaoBaseObject; }
        }

        #region IBORepresentationReader Members

        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (ApplicationTag tag in DAO.GetByApplication(iApplicationID))
                yield return tag;
        }

        /// <summary>
        /// New tags are announced by the writer, so roles that allow new items get them.
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof(ApplicationTagWriter); }
        }

        #endregion
    }
}
