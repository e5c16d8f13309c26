using System.Collections.Generic;
using Privitix.Directory.DAO;

namespace Privitix.Directory
{
    /// <summary>
    /// Writes application tags: tags whose members are applications (table tag_applications).
    /// The tag rows carry this class name as bo_type.
    /// </summary>
    public class ApplicationTagWriter : TagWriter, Privitix.ObjectEvent.IApplicationAwarePublisher
    {
        public ApplicationTagWriter()
            : base()
        {
        }

        /// <summary>
        /// IDs of the tagged applications; changes are stored by Update.
        /// </summary>
        public List<int> ApplicationIDs
        {
            get { return DAO.ApplicationIDs; }
        }

        public ApplicationTagKind ApplicationTagKind
        {
            get { return DAO.ApplicationTagKind; }
            set { DAO.ApplicationTagKind = value; }
        }

        private ApplicationTagWriterDAO DAO
        {
            get { return (ApplicationTagWriterDAO)DaoBaseObject; }
        }

        protected override void SetDAO()
        {
            this.SetDaoObject(DirDAOFactory.GetDAOFactory().GetApplicationTagWriterDAO());
        }
    }
}
