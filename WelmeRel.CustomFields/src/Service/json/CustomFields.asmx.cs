/*
 * Exposes the custom-field facade as JSON-RPC methods, each forwarding its arguments unchanged to
 * the facade method of the same name and returning its SerializationWrapper. The facade is a
 * JsonCustomFieldsFacade created on first use and then reused by this service instance. Reads are
 * marked idempotent and saves are not. The service registers under the namespace "CustomFields" at
 * a fixed relative URL.
 */
using Privitix.Json.Rpc;
using WelmeRel.CustomFields.Service;
using Privitix.Serialization;
using Privitix.Reflection;
using Jayrock.JsonRpc;

namespace WelmeRel.CustomFields.Service.json
{
	[Loadable(Description="CustomFields JSON WebService")]
	public class CustomFields : PluginableJsonServiceBase
	{
		private CustomFieldsFacade m_facade = null;
		
		/// <summary>
		/// Creates the facade on first access; every service method goes through this property
		/// rather than the field, so none of them sees it null.
		/// </summary>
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
		#region JSON service methods
		
		/// <summary>
		/// The Get methods are marked idempotent, though the designer reads behind them can still
		/// save a new designer on their first call for a namespace.
		/// </summary>
		[JsonRpcMethodAttribute(Idempotent = true)]
		public SerializationWrapper GetCustomFieldsDesignerByAppIDAndNamespace(int appId, string strNamespace)
		{
			return Facade.GetCustomFieldsDesignerByAppIDAndNamespace(appId, strNamespace);
		}
		
		[JsonRpcMethodAttribute(Idempotent = true)]
		public SerializationWrapper GetCustomFieldsDesignerItemsByAppIDAndNamespace(int appId, string strNamespace)
		{
			return Facade.GetCustomFieldsDesignerItemsByAppIDAndNamespace(appId, strNamespace);
		}

		/// <summary>
		/// Save methods are marked non-idempotent because each call updates or inserts rows.
		/// </summary>
		[JsonRpcMethodAttribute(Idempotent = false)]
		public SerializationWrapper SaveCustomFieldDesignerItemsByAppIDAndNamespace(int appId, string strNamespace, CustomFieldDesignerItemBag[] customFieldDesignerItems)
		{
			return Facade.SaveCustomFieldDesignerItemsByAppIDAndNamespace(appId, strNamespace, customFieldDesignerItems);
		}
		
		[JsonRpcMethodAttribute(Idempotent = true)]
		public SerializationWrapper GetCustomFieldsTemplate(int appId, int iCustomFieldTemplateID, string strNamespace)
		{
			return Facade.GetCustomFieldsTemplate(appId, iCustomFieldTemplateID, strNamespace);
		}
		
		[JsonRpcMethodAttribute(Idempotent = false)]
		public SerializationWrapper SaveCustomFieldTemplateItems(int appId, int iCustomFieldTemplateID, WelmeRel.Online.Directory.CustomFieldTemplateItemBag[] customFieldDesignerItems)
		{
			return Facade.SaveCustomFieldTemplateItems(appId, iCustomFieldTemplateID, customFieldDesignerItems);
		}

		
		[JsonRpcMethodAttribute(Idempotent = true)]
		public SerializationWrapper GetCustomFields(int appId, int iCustomFieldTemplateID, int iObjectID, string strNamespace)
		{
			return Facade.GetCustomFields(appId, iCustomFieldTemplateID, iObjectID, strNamespace);
		}
		
		[JsonRpcMethodAttribute(Idempotent = false)]
		public SerializationWrapper SaveCustomFieldValues(int appId, int iObjectID, WelmeRel.Online.Directory.CustomFieldTemplateItemBag[] customFieldDesignerItems, string strNamespace)
		{
			return Facade.SaveCustomFieldValues(appId, iObjectID, customFieldDesignerItems, strNamespace);
		}
		
		[JsonRpcMethodAttribute(Idempotent = true)]
		public SerializationWrapper GetDesignerItemsFromApplicationID(int appId, string strNamespace)
		{
			return Facade.GetDesignerItemsFromApplicationID(appId, strNamespace);
		}
		#endregion
		
		public override string Namespace
		{
			get { return "CustomFields"; }
		}
		
		public override string Url
		{
			get { return "Services/CustomFields.ashx"; }
		}		
		
	}
	
}
