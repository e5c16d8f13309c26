using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using Jint.Native;

using Privitix.Scripting;
using Privitix.Serialization;

using WelmeRel.Online.Link.Scripting;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// What the script editor knows of one exposed item: a top-level object (with its properties
    /// and functions as children), a property or a function. Built by reflection from the
    /// exposable classes and their editor attributes (EditorDescription, TopEditorObject,
    /// CustomEditorInputElement, ReadOnlyProperty, HiddenFromEditor) and sent to the editor as JSON.
    /// </summary>
    [Serialize]
    public class ExposedItemInfo
    {
        /// <summary>
        /// What an item is to a script.
        /// </summary>
        public enum ItemKind
        {
            Object = 0,
            Property = 1,
            Function = 2
        }

        private string m_strName;
        private ItemKind m_kind;
        private string m_strType;
        private string m_strTopObject;
        private string m_strDescription;
        private string m_strLongDescription;
        private string[] m_arrReturnTypes = new string[0];
        private string[] m_arrParameters = new string[0];
        private EditorInputElement? m_inputElement;
        private bool m_bReadOnly;
        private string[] m_arrOptions = new string[0];
        private ExposedItemInfo[] m_arrChildren = new ExposedItemInfo[0];

        /// <summary>
        /// A top-level object exposed under strName; its public properties and functions become
        /// the children (properties first, in declaration order).
        /// </summary>
        public ExposedItemInfo(string strName, Type type)
            : this(strName, type, new List<Type>())
        {
        }

        /// <summary>
        /// A top-level function (e.g. "log"); the method's name is the script name.
        /// </summary>
        public ExposedItemInfo(MethodInfo method)
        {
            m_strName = method.Name;
            m_kind = ItemKind.Function;
            m_strType = GetScriptTypeName(method.ReturnType);

            List<string> listParameters = new List<string>();
            foreach (ParameterInfo parameter in method.GetParameters())
            {
                listParameters.Add(parameter.Name);
            }
            m_arrParameters = listParameters.ToArray();

            m_ReadAttributes(method);
        }

        /// <summary>
        /// A property, e.g. an editor option or a member of an exposed object.
        /// </summary>
        public ExposedItemInfo(PropertyInfo property)
            : this(property, new List<Type>())
        {
        }

        private ExposedItemInfo(string strName, Type type, List<Type> listTypesAbove)
        {
            m_strName = strName;
            m_kind = ItemKind.Object;
            m_strType = GetScriptTypeName(type);
            m_ReadAttributes(type);
            m_arrChildren = m_GetChildren(type, listTypesAbove);
        }

        private ExposedItemInfo(PropertyInfo property, List<Type> listTypesAbove)
        {
            m_strName = property.Name;
            m_kind = ItemKind.Property;
            m_strType = GetScriptTypeName(property.PropertyType);
            m_ReadAttributes(property);

            m_bReadOnly = property.GetCustomAttributes(typeof(ReadOnlyPropertyAttribute), true).Length > 0;

            // An exposed object reached through the property is described member by member, except
            // when the same type is already being described further up (e.g. user -> tags -> user).
            if (typeof(Exposable).IsAssignableFrom(property.PropertyType) && !listTypesAbove.Contains(property.PropertyType))
            {
                m_arrChildren = m_GetChildren(property.PropertyType, listTypesAbove);
            }
        }

        #region Serialized members

        [Serialize("name")]
        public string Name
        {
            get { return m_strName; }
        }

        [Serialize("kind")]
        public ItemKind Kind
        {
            get { return m_kind; }
        }

        /// <summary>
        /// Script type of the value (of a function: of its result): String, Number, Boolean, Date,
        /// Array, Object, Function, void, or the name of an exposed class without "Exposable".
        /// </summary>
        [Serialize("type")]
        public string TypeName
        {
            get { return m_strType; }
        }

        /// <summary>
        /// The global name of the item's class when it is a top-level script object (TopEditorObject).
        /// </summary>
        [Serialize("topObject", OmitEmpty = true)]
        public string TopObject
        {
            get { return m_strTopObject; }
        }

        [Serialize("description", OmitEmpty = true)]
        public string Description
        {
            get { return m_strDescription; }
        }

        [Serialize("longDescription", OmitEmpty = true)]
        public string LongDescription
        {
            get { return m_strLongDescription; }
        }

        /// <summary>
        /// Script types of the values inside a returned array or object.
        /// </summary>
        [Serialize("returnTypes")]
        public string[] ReturnTypes
        {
            get { return m_arrReturnTypes; }
        }

        /// <summary>
        /// Parameter names of a function.
        /// </summary>
        [Serialize("parameters")]
        public string[] Parameters
        {
            get { return m_arrParameters; }
        }

        /// <summary>
        /// The input the editor offers for the test value; null means the default for the type.
        /// </summary>
        [Serialize("inputElement", OmitEmpty = true)]
        public EditorInputElement? InputElement
        {
            get { return m_inputElement; }
        }

        [Serialize("readOnly")]
        public bool ReadOnly
        {
            get { return m_bReadOnly; }
        }

        /// <summary>
        /// The values a Select input offers.
        /// </summary>
        [Serialize("options")]
        public string[] Options
        {
            get { return m_arrOptions; }
        }

        [Serialize("children")]
        public ExposedItemInfo[] Children
        {
            get { return m_arrChildren; }
        }

        #endregion Serialized members

        /// <summary>
        /// Sets the values the editor offers in a Select input (e.g. the operations of a click script).
        /// </summary>
        public void SetOptions(string[] arrOptions)
        {
            m_arrOptions = arrOptions ?? new string[0];
        }

        /// <summary>
        /// The editor information of the evaluator that runs scripts of the given type. For click
        /// scripts the first sub type is the click script class.
        /// </summary>
        public static ExposedItemInfo[] GetByScriptType(ScriptType scriptType, string[] arrSubTypes)
        {
            switch (scriptType)
            {
                case ScriptType.Field:
                    return new FieldScriptEvaluator().GetEditorInfo();
                case ScriptType.Event:
                    return new EventScriptEvaluator().GetEditorInfo();
                case ScriptType.Link:
                    return new LinkScriptEvaluator().GetEditorInfo();
                case ScriptType.Click:
                    return new ClickScriptEvaluator().GetEditorInfo(arrSubTypes[0], 0, new string[0]);
                default:
                    throw new ArgumentException("No script editor information for script type " + scriptType.ToString("g") + ".");
            }
        }

        /// <summary>
        /// The name scripts and the editor use for values of a .NET type.
        /// </summary>
        public static string GetScriptTypeName(Type type)
        {
            if (type == null || type == typeof(void))
                return "void";

            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying;

            if (type == typeof(string) || type == typeof(char))
                return "String";
            if (type == typeof(bool))
                return "Boolean";
            if (type == typeof(double) || type == typeof(float) || type == typeof(decimal) || type == typeof(int) || type == typeof(long)
                || type == typeof(short) || type == typeof(byte) || type == typeof(uint) || type == typeof(ulong) || type == typeof(ushort) || type == typeof(sbyte))
                return "Number";
            if (type == typeof(DateTime) || typeof(JsDate).IsAssignableFrom(type))
                return "Date";
            if (typeof(Delegate).IsAssignableFrom(type))
                return "Function";
            if (typeof(Exposable).IsAssignableFrom(type))
            {
                string strName = type.Name;
                return strName.EndsWith("Exposable") && strName.Length > "Exposable".Length
                    ? strName.Substring(0, strName.Length - "Exposable".Length)
                    : strName;
            }
            if (type.IsArray || typeof(JsArray).IsAssignableFrom(type) || typeof(IList).IsAssignableFrom(type))
                return "Array";

            return "Object";
        }

        private void m_ReadAttributes(MemberInfo member)
        {
            object[] arrAttributes = member.GetCustomAttributes(typeof(EditorDescriptionAttribute), true);
            if (arrAttributes.Length > 0)
            {
                EditorDescriptionAttribute description = (EditorDescriptionAttribute)arrAttributes[0];
                m_strDescription = description.Description;
                m_strLongDescription = description.LongDescription;
                m_arrReturnTypes = Array.ConvertAll(description.ReturnTypes, x => GetScriptTypeName(x));
            }

            arrAttributes = member.GetCustomAttributes(typeof(CustomEditorInputElementAttribute), true);
            if (arrAttributes.Length > 0)
            {
                m_inputElement = ((CustomEditorInputElementAttribute)arrAttributes[0]).Element;
            }

            Type type = member as Type;
            if (type == null && member is PropertyInfo)
                type = ((PropertyInfo)member).PropertyType;

            if (type != null)
            {
                arrAttributes = type.GetCustomAttributes(typeof(TopEditorObjectAttribute), false);
                if (arrAttributes.Length > 0)
                {
                    m_strTopObject = ((TopEditorObjectAttribute)arrAttributes[0]).Name;
                }
            }
        }

        /// <summary>
        /// The public instance properties (without indexers) and functions of an exposed class
        /// that are not hidden from the editor.
        /// </summary>
        private static ExposedItemInfo[] m_GetChildren(Type type, List<Type> listTypesAbove)
        {
            List<ExposedItemInfo> listChildren = new List<ExposedItemInfo>();
            listTypesAbove.Add(type);

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length != 0 || HiddenFromEditor.IsAppliedTo(property))
                    continue;

                listChildren.Add(new ExposedItemInfo(property, listTypesAbove));
            }

            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.IsSpecialName || method.IsGenericMethodDefinition || HiddenFromEditor.IsAppliedTo(method))
                    continue;

                listChildren.Add(new ExposedItemInfo(method));
            }

            listTypesAbove.Remove(type);
            return listChildren.ToArray();
        }
    }
}
