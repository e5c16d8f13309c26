/*
 * Business-object facade over CustomFieldDesignerReaderDAO. The constructor stores a new DAO in
 * the inherited DaoBaseObject, and each query method forwards to it through the DAO property,
 * which casts it back. The results arrive from the DAO already copied into lists, so callers can
 * enumerate them more than once.
 */
using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.CustomFields;
using WelmeRel.CustomFields.DAO;

namespace WelmeRel.CustomFields
{
    public class CustomFieldDesignerReader : BOReaderBase
    {
        public CustomFieldDesignerReader() {
            this.DaoBaseObject = new CustomFieldDesignerReaderDAO();
        }

        public IEnumerable<CustomFieldDesignerBag> GetAllCustomFieldDesigners(){
            return DAO.GetAllCustomFieldDesigners();
        }

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByID(int iDesignerID){
            return DAO.GetCustomFieldDesignerByID(iDesignerID);
        }

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByApplicationID(int iApplicationID){
            return DAO.GetCustomFieldDesignerByApplicationID(iApplicationID);
        }

        protected WelmeRel.CustomFields.DAO.CustomFieldDesignerReaderDAO DAO {
            get { return (WelmeRel.CustomFields.DAO.CustomFieldDesignerReaderDAO)DaoBaseObject; }
        }
    }
}
