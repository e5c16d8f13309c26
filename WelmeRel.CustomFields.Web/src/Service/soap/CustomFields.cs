/*
 * Publishes two SOAP methods that read and edit a user's custom-field values, always in the "user"
 * namespace. Each call logs its arguments and runs inside a Profile scope, which opens a profiler
 * entry on the Soap channel and closes it on dispose. It then delegates to a
 * SoapCustomFieldsFacade built from the encrypted session id passed in the call. Exceptions are
 * logged and turned into the XML response instead of propagating, so callers read failures from
 * the returned document. Disposing the service ends the session round trip.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Privitix.Web.Services.Soap;

using Privitix.DAO;

using Privitix.Collections;

using Privitix.Directory.Security;

using Privitix.Profiling;


using Privitix.Web;

namespace WelmeRel.CustomFields.Web.Service.soap
{
    /// <summary>
    /// The WelmeRel service
    /// </summary>
    [WebService(Namespace = "http://customfields.example/services/")]
    [WebServiceBindingAttribute(ConformsTo = WsiProfiles.BasicProfile1_1)]
    public class CustomFields : WebService
    {
        /// <summary>
        /// One logger shared by all instances of the service.
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger(); 

        /// <summary>
        /// Cached facade; see GetCustomFieldsService for when it is built.
        /// </summary>
        private CustomFieldsFacade m_CustomFieldsBase;

        public CustomFields()
        {
        }

        protected override void Dispose(bool disposing)
        {
            // The session round trip is ended only on a disposing call, before the base class
            // disposes.
            if (disposing)
            {
                // clean up session objects
                Privitix.Directory.Session.EndSessionRoundTrip();
            }

            base.Dispose(disposing);
        }

       

        /// <summary>
        /// Create the Customfields service
        /// </summary>
        /// <param name="strEncSessionID">Encrytped sessionID</param>
        /// <returns>The custom fields service</returns>
        protected CustomFieldsFacade GetCustomFieldsService(string strEncSessionID)
        {
            if (m_CustomFieldsBase == null)
            {
                // The facade is built on the first call only. Later calls on the same instance
                // reuse it and ignore any different session id they pass.
                m_CustomFieldsBase = new SoapCustomFieldsFacade(strEncSessionID);
            }
            return m_CustomFieldsBase;
        }


        /// <summary>
        /// Save the new information.
        /// </summary>
        /// <param name="strSessionID">The encrypted version of session id</param>
        /// <param name="iApplicationID">The id of application</param>
        /// <param name="iObjectID">The id of object</param>
        /// <param name="strLabel">The label of the custom field. This cannot be changed by the user.</param>      
        /// <param name="strValue">The user provided value.</param>      
        [WebMethod()]
        public XmlDocument EditUserCustomFieldValue(string strSessionID, int iApplicationID, int iObjectID, string strLabel, string strValue)
        {
            using (new Profile("EditUserCustomFieldValue"))
            {
                // Logged before the facade runs, so rejected attempts are logged as well.
                m_nlog.Info("SOAP.EditUserCustomFieldValue(iApplicationID: {0}, iObjectID: {1}, strLabel: {2}, strValue: {3})", iApplicationID, iObjectID, strLabel, strValue);

                XmlResponse response;
                try
                {
                    // The namespace is fixed to "user", so the facade's user-access check and the
                    // user template lookup both apply.
                    response = XmlResponse.Create(GetCustomFieldsService(strSessionID).EditCustomFieldValue(iApplicationID, "user", iObjectID, strLabel, strValue));
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    // The exception itself becomes the response, so the caller gets an XML
                    // document in both the success and the failure case.
                    response = XmlResponse.Create(ex);
                }
                return response.ResponseXml;
            }
        }

        [WebMethod()]
        public XmlDocument GetUserCustomFieldValues(string strSessionID, int iApplicationID, int iObjectID)
        {
            using (new Profile("GetUserCustomFieldValues"))
            {
                m_nlog.Info("SOAP.GetUserCustomFieldValues(iApplicationID: {0}, iObjectID: {1})", iApplicationID, iObjectID);

                XmlResponse response;
                try
                {
                    // Each stored value is mapped to a SoapCustomFieldValue that carries only its
                    // label and value.
                    response = XmlResponse.Create(
                        (GetCustomFieldsService(strSessionID)
                            .GetCustomFieldValues(iApplicationID, "user", iObjectID))
                            .ConvertAll<CustomFieldValueBag, SoapCustomFieldValue>(v => 
                                new SoapCustomFieldValue(v))
                    ); 
                                 
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().FullName, ex);
                    m_nlog.Error(ex.Message);
                    response = XmlResponse.Create(ex);
                }
                return response.ResponseXml;
            }
        }


        #region Profiling Class
        /// <summary>
        /// Soap profile class
        /// </summary>
        class Profile : IDisposable
        {
            string _strChannel = "Soap";
            public Profile(string strLabel)
            {
                // The entry is named "CustomFields." plus the method label, for example
                // "CustomFields.GetUserCustomFieldValues".
                ProfilerManager.Profile(_strChannel, "CustomFields." + strLabel);
            }
            public void Dispose()
            {
                ProfilerManager.EndProfile(_strChannel);
            }
        }

        #endregion          
    }   
}
