/*
 * Exposes custom field reads to scripts as the customFields object. getValues asks a private
 * facade for the value bags of one object in a namespace, wraps each bag for script use and
 * returns them as a script array.
 */
using System.Collections.Generic;
using WelmeRel.Online.Scripting;
using Jint;
using Jint.Native;
using WelmeRel.CustomFields;
using Privitix.Collections;
using WelmeRel.Online.Scripting.WebServiceScript;
using WelmeRel.WebServiceScript.ServiceFacade;

namespace WelmeRel.WebServiceScript
{
    [TopEditorObject("customFields")]
    [EditorDescription("custom fields api")]
    public class CustomFieldsServiceExposable : WebServiceScriptExposable
    {
        private readonly CustomFieldsScriptFacade m_customFieldsFacade = new CustomFieldsScriptFacade();

        public CustomFieldsServiceExposable(int iApplicationID, IGlobal global) :
            base(iApplicationID, global)
        {
            
        }

        #region methods

        [EditorDescription("Gets custom field values")]
        public JsArray getValues(string strNamespace, int iObjectID )
        {
            // The facade receives this instance's application ID, and each bag is wrapped in a
            // CustomFieldValueExposable before CreateJsArray builds the array with the shared
            // global.
            IEnumerable<CustomFieldValueBag> valueBags = this.m_customFieldsFacade.GetCustomFieldValues(this.ApplicationID, strNamespace, iObjectID);
            IEnumerable<CustomFieldValueExposable> values = valueBags.ConvertAll(cfBag=>new CustomFieldValueExposable(cfBag));
            return this.CreateJsArray(values, Global);
        }
        #endregion
    }
}
