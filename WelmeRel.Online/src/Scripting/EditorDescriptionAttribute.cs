using System;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Text the script editor shows for an exposed object, property or function: a short
    /// description (tooltip), an optional long description (help pane, may hold simple HTML) and,
    /// for members that return script arrays or objects, the exposable types of the items returned.
    /// Read by ExposedItemInfo.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class EditorDescriptionAttribute : Attribute
    {
        private string m_strDescription;
        private string m_strLongDescription;
        private Type[] m_arrReturnTypes;

        public EditorDescriptionAttribute(string strDescription)
            : this(strDescription, null)
        {
        }

        /// <summary>
        /// Without a long description the short one is shown in both places.
        /// </summary>
        public EditorDescriptionAttribute(string strDescription, string strLongDescription, params Type[] arrReturnTypes)
        {
            m_strDescription = strDescription;
            m_strLongDescription = strLongDescription ?? strDescription;
            m_arrReturnTypes = arrReturnTypes ?? new Type[0];
        }

        public string Description
        {
            get { return m_strDescription; }
        }

        public string LongDescription
        {
            get { return m_strLongDescription; }
        }

        /// <summary>
        /// Types of the values a member hands back inside an array or object (e.g. the items of a
        /// JsArray); empty when the declared type says it all.
        /// </summary>
        public Type[] ReturnTypes
        {
            get { return m_arrReturnTypes; }
        }
    }
}
