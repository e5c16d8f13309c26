/*
 * Reads custom_field_template rows into CustomFieldTemplateBag objects. It groups them the same
 * way as the designer reader, keyed on template_id, with each bag carrying the designer_id of its
 * run's first row. GetCustomFieldTemplates stores its SQL in m_strSQL, which GetSqlCommand returns
 * to the base reader.
 */
using System.Collections.Generic;
using WelmeRel.CustomFields;
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldTemplateReaderDAO : DAOReaderBase
    {
        private string m_strSQL;

        public IEnumerable<CustomFieldTemplateBag> GetCustomFieldTemplates()
        {
            m_strSQL = "SELECT * FROM custom_field_template";

            // Returns the lazy iterator itself, so the query runs only when the caller enumerates
            // it, and again on every new enumeration.
            return ExecuteGateCustomFieldTemplateReader(0, -1);
        }



        /// <summary>
        /// A bag is yielded when template_id changes, and once more after the loop for the final
        /// run; a template_id of 0 only seeds a run, so it never yields a bag. Example: rows with
        /// template IDs 3, 3, 4 yield bag 3 at the 4 row and bag 4 at the end.
        /// </summary>
        protected virtual IEnumerable<CustomFieldTemplateBag> ExecuteGateCustomFieldTemplateReader(int iStartIndex, int iCount)
        {
            int iIterationCount = 0;
            int iLastTemplateID = 0;
            int iCacheTableID = 0;
            int iCurrentDesignerID = 0;

            foreach (System.Data.IDataReader dr in Execute()) {

                if (iCount == -1 || iIterationCount < iStartIndex + iCount) {
                    if (iIterationCount >= iStartIndex) {
                        if (iLastTemplateID == 0)
                        {
                            iLastTemplateID = GetInteger(dr, "template_id");
                            iCurrentDesignerID = GetInteger(dr, "designer_id");
                            
                        }
                        if (iLastTemplateID != GetInteger(dr, "template_id")){
                            yield return new CustomFieldTemplateBag(iLastTemplateID, iCurrentDesignerID);
                            iLastTemplateID = GetInteger(dr, "template_id");
                            iCurrentDesignerID = GetInteger(dr, "designer_id");
                            iIterationCount++;
                        }
                            
                    } else {

                            // Runs before iStartIndex are skipped: template_id is compared against
                            // iCacheTableID, and each change is counted without building a bag.
                            if (iCacheTableID == 0)
                            {
                                iCacheTableID = GetInteger(dr, "template_id");
                                GetInteger(dr, "designer_id");
                                
                            }else{
                                if (iCacheTableID != GetInteger(dr, "template_id"))
                                {
                                    iCacheTableID = GetInteger(dr, "template_id");
                                    GetInteger(dr, "designer_id");
                                    iIterationCount++;
                                }
                            }
                    }
                } else {
                    break;
                }
            }

            if (iLastTemplateID != 0)
                yield return new CustomFieldTemplateBag(iLastTemplateID, iCurrentDesignerID);
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

    }
}
