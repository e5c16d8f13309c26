/*
 * Supplies the SOAP form of the facade, which takes its session id from an encrypted id passed by
 * the caller, and the Label/Value pair that the SOAP read method returns for each stored value.
 */
using static Privitix.Localization.Language;
using Privitix.Serialization;

using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Profiling;


namespace WelmeRel.CustomFields.Web.Service.soap
{
    /// <summary>
    /// Soap facade for the custom fields service
    /// </summary>
    public class SoapCustomFieldsFacade : CustomFieldsFacade
    {
        /// <summary>
        /// Create the facade with the given session id
        /// </summary>
        /// <param name="strEncryptedSessionID"></param>
        public SoapCustomFieldsFacade(string strEncryptedSessionID)
        {
            // Decrypted once, when the facade is built; GetSessionID then returns the stored int.
            m_iSessionID = Privitix.DAO.DAOBase.DecryptID(strEncryptedSessionID);
        }
        

        private int m_iSessionID;
        protected override int GetSessionID
        {
            get
            {                
                return m_iSessionID;
            }
        }
    }

    [Serialize]
    public class SoapCustomFieldValue
    {
        /// <summary>
        /// The parameterless constructor leaves Label and Value null.
        /// </summary>
        public SoapCustomFieldValue() { }

        public SoapCustomFieldValue(CustomFieldValueBag cfvb)
        {
            // Only FieldLabel and Value are copied; all other fields of the bag are dropped.
            Label = cfvb.FieldLabel;
            Value = cfvb.Value;
        }

        [Serialize]
        public string Label { get; set; }

        [Serialize]
        public string Value { get; set; }
    }

}
