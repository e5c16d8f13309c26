/*
 * Extends the gate user view used by edit-user click scripts with three device slots and a set of
 * custom field values that take precedence over the stored ones. Missing devices become default
 * placeholders, so the device properties always return an object. Each device read builds a new
 * DeviceExposable without a phone number.
 */
using Jint.Native;
using System.Collections.Generic;

namespace WelmeRel.Online.Scripting
{    

    /// <summary>
    /// user object
    /// </summary>
    [EditorDescription("user object")]
    public class EditUserExposable : GateUserExposable
    {
        private EditUserClickScriptDevice _dev1;
        private EditUserClickScriptDevice _dev2;
        private EditUserClickScriptDevice _dev3;
        private Dictionary<string, string> _overriddenCustomFields;

        public EditUserExposable(Directory.GateUserBag bag, EditUserClickScriptDevice dev1, EditUserClickScriptDevice dev2, EditUserClickScriptDevice dev3, Dictionary<string, string> OverriddenCustomFields, IGlobal global)
            : base(bag, global)
        {
            // A null device argument is replaced by a default EditUserClickScriptDevice, so
            // device1 to device3 need no null checks.
            _dev1 = dev1 ?? new EditUserClickScriptDevice();
            _dev2 = dev2 ?? new EditUserClickScriptDevice();
            _dev3 = dev3 ?? new EditUserClickScriptDevice();
            _overriddenCustomFields = OverriddenCustomFields;
        }


        [CustomEditorInputElement(EditorInputElement.None)]        
        public DeviceExposable device1
        {
            // A new wrapper is built on each access, so two reads of device1 give distinct objects
            // holding the same id and IMEI.
            get { return new DeviceExposable(_dev1.ID, _dev1.IMEI, this.m_global); }
        }

        [CustomEditorInputElement(EditorInputElement.None)]        
        public DeviceExposable device2
        {
            get { return new DeviceExposable(_dev2.ID, _dev2.IMEI, this.m_global); }
        }

        [CustomEditorInputElement(EditorInputElement.None)]        
        public DeviceExposable device3
        {
            get { return new DeviceExposable(_dev3.ID, _dev3.IMEI, this.m_global); }
        }

        /// <summary>
        /// Get a customfield value using label as the key        
        /// </summary>
        /// <param name="strLabel">Label of the customfield</param>        
        /// <returns>string</returns>
        public override string getCustomFieldValue(string strLabel)
        {
            string strValue = string.Empty;

            // An override wins when its label is a key in the dictionary, using the dictionary's
            // own comparer. Otherwise the base class supplies the stored value. A null dictionary
            // means there are no overrides.
            if (_overriddenCustomFields != null && _overriddenCustomFields.ContainsKey(strLabel))
            {
                strValue = _overriddenCustomFields[strLabel];
            }
            else
            {
                strValue = base.getCustomFieldValue(strLabel);
            }
            return strValue;
        }
    }
}
