/*
 * Exposes the facade's designer, template and value operations as JSON-RPC methods of a loadable
 * plugin service. Each method forwards its arguments unchanged to a JsonCustomFieldsFacade, which
 * is created on first use and takes its session id from the session cookie of the current HTTP
 * request. Read methods are marked idempotent and save methods are not. The service reports its
 * namespace and handler URL through the plugin overrides.
 */
using Privitix.Json.Rpc;
using static Privitix.Localization.Language;
using Jayrock.JsonRpc;

using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Serialization;

using Privitix.Web;
using Privitix.Web.UI;
using Privitix.Web.Services;


using System.Web;

namespace WelmeRel.CustomFields.Web.Service.json
{
    [Loadable(Description = "CustomFields JSON WebService")]
    public class CustomFields : PluginableJsonServiceBase
    {
        /// <summary>
        /// One facade per service instance, created by the Facade getter on first access and reused
        /// afterwards.
        /// </summary>
        private CustomFieldsFacade m_facade = null;
        protected CustomFieldsFacade Facade
        {
            get
            {
                if (m_facade == null)
                {
                    m_facade = new JsonCustomFieldsFacade();
                }
                return m_facade;
            }
        }

        #region JsonRPC Methods
        /// <summary>
        /// The JSON parameter appId maps to the facade's iApplicationID; the other parameters keep
        /// the facade's meaning.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCustomFieldsDesignerByAppIDAndNamespace(int appId, string strNamespace)
        {
            return Facade.GetCustomFieldsDesignerByAppIDAndNamespace(appId, strNamespace);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCustomFieldsDesignerItemsByAppIDAndNamespace(int appId, string strNamespace)
        {
            return Facade.GetCustomFieldsDesignerItemsByAppIDAndNamespace(appId, strNamespace);
        }
      
        [JsonRpcMethod(Idempotent = false)]
        public SerializationWrapper SaveCustomFieldDesignerItemsByAppIDAndNamespace(int appId, string strNamespace, CustomFieldDesignerItemBag[] customFieldDesignerItems)
        {
            return Facade.SaveCustomFieldDesignerItemsByAppIDAndNamespace(appId, strNamespace, customFieldDesignerItems);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCustomFieldsTemplate(int appId, int iCustomFieldTemplateID, string strNamespace)
        {
            return Facade.GetCustomFieldsTemplate(appId, iCustomFieldTemplateID, strNamespace);
        }
        
        [JsonRpcMethod(Idempotent = false)]
        public SerializationWrapper SaveCustomFieldTemplateItems(int appId, int iCustomFieldTemplateID, CustomFieldTemplateItemBag[] customFieldTemplateItems)
        {
            return Facade.SaveCustomFieldTemplateItems(appId, iCustomFieldTemplateID, customFieldTemplateItems);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCustomFields(int appId, int iCustomFieldTemplateID, int iObjectID, string strNamespace)
        {
            return Facade.GetCustomFields(appId, iCustomFieldTemplateID, iObjectID, strNamespace);
        }

        [JsonRpcMethod(Idempotent = false)]
        public SerializationWrapper SaveCustomFieldValues(int appId, int iObjectID, CustomFieldTemplateItemBag[] customFieldDesignerItems, string strNamespace)
        {
            return Facade.SaveCustomFieldValues(appId, iObjectID, customFieldDesignerItems, strNamespace);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetDesignerItemsFromApplicationID(int appId, string strNamespace)
        {
            return Facade.GetDesignerItemsFromApplicationID(appId, strNamespace);
        }
        #endregion

        #region Plugin WebService interface implementation
        /// <summary>
        /// Namespace and Url are the values the plugin service base reads to register this service;
        /// the URL is a relative handler path.
        /// </summary>
        public override string Namespace
        {
            get { return "CustomFields"; }
        }

        public override string Url
        {
            get { return "Services/CustomFields.ashx"; }
        }        
        #endregion
    }

    /// <summary>
    /// Json version of the custom fields facade
    /// </summary>
    public class JsonCustomFieldsFacade : CustomFieldsFacade
    {
        protected override int GetSessionID
        {
            // Reads SessionCookie.Get(HttpContext.Current) on each call, so it only works during
            // an HTTP request.
            get
            {
                // the session cookie sessionid
                Privitix.Web.SessionCookie c = Privitix.Web.SessionCookie.Get(HttpContext.Current);
                return c.SessionID;
            }
        }
    }
}
