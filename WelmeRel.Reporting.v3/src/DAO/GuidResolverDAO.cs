using System;
using System.Globalization;

namespace WelmeRel.Reporting.v3.DAO
{
    /// <summary>
    /// Finds the local ID of an object from its template guid: the object of that type in the
    /// application's template, else any object of that type with the guid; 0 when there is none.
    /// </summary>
    public class GuidResolverDAO
    {
        public int Resolve(string strGuid, int iApplicationID, Type type)
        {
            string strGuidText = new Guid(strGuid).ToString();
            ParameterizedReaderDAO reader = new ParameterizedReaderDAO();
            object oID = reader.Scalar(
                "SELECT t.object_id FROM template t JOIN template tp ON t.parent_id = tp.template_id " +
                "WHERE t.template_guid = ? AND t.object_type = ? AND tp.object_id = ? AND (t.deleted IS NULL OR t.deleted = 0)",
                strGuidText, type.FullName, iApplicationID);
            if (oID == null)
            {
                oID = reader.Scalar(
                    "SELECT MIN(t.object_id) FROM template t WHERE t.template_guid = ? AND t.object_type = ? AND (t.deleted IS NULL OR t.deleted = 0)",
                    strGuidText, type.FullName);
            }
            return oID == null ? 0 : Convert.ToInt32(oID, CultureInfo.InvariantCulture);
        }
    }
}
