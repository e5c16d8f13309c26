using Privitix.Directory.DAO;

namespace Privitix.Directory
{
    /// <summary>
    /// Writes application tags: tags whose members are applications (table tag_applications).
    /// The tag rows carry this class name as bo_type.
    /// </summary>
    public class ApplicationTagWriter : TagWriter
    {
        public ApplicationTagWriter()
            : base()
        {
        }

        protected override void SetDAO()
        {
            this.SetDaoObject(DirDAOFactory.GetDAOFactory().GetApplicationTagWriterDAO());
        }
    }
}
