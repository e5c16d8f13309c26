/*
 * Creates a CustomFieldTemplateReaderDAO in the inherited DaoBaseObject on construction and
 * exposes it, cast back to its own type, through the protected DAO property.
 */
using Privitix.DAO;
using WelmeRel.CustomFields;
using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    public class CustomFieldTemplateReader : BOReaderBase
    {
        public CustomFieldTemplateReader() {
            this.DaoBaseObject = new CustomFieldTemplateReaderDAO();
        }

        protected WelmeRel.CustomFields.DAO.CustomFieldTemplateReaderDAO DAO {
            get { return (WelmeRel.CustomFields.DAO.CustomFieldTemplateReaderDAO)DaoBaseObject; }
        }
    }
}
