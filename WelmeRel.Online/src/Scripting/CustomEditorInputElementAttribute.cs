using System;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// The input the script editor offers for setting the test value of a property before a test
    /// run. Properties without this attribute get the editor's default input for their type; None
    /// means the value cannot be set from the editor, Extern that it comes from outside the editor
    /// (e.g. the user or geofence the test runs on). Read by ExposedItemInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class CustomEditorInputElementAttribute : Attribute
    {
        private EditorInputElement m_element;

        public CustomEditorInputElementAttribute(EditorInputElement element)
        {
            m_element = element;
        }

        public EditorInputElement Element
        {
            get { return m_element; }
        }
    }
}
