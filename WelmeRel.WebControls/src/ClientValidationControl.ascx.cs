/*
 * Renders an inline script holding client-side validation rules for a type that is loaded by name
 * from a named assembly. m_GetProperties walks the type's public instance properties, descends
 * into any property whose type implements IValidatable, and records each property's
 * ClientValidationAttribute keys and values under a member name. m_GetMemberName gives numbered
 * names to properties whose name is already taken. RenderContents then renames the first of each
 * such group with a 1 suffix before serializing both dictionaries to JSON, and writes nothing when
 * the type is not found in the assembly.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

using Privitix.Reflection;

using Privitix.Validation;
using Privitix.Validation.Client;

using Privitix.Serialization;
using Jayrock.Json;

namespace WelmeRel.WebControls
{
    /// <summary>
    /// Emits an inline script that stores client validation rules and messages for Type's
    /// properties in Privitix.Validation.validateOptions.
    /// </summary>
    public class ClientValidationControl : WebControl
    {
        /// <summary>
        /// FormID and ValidatorID, joined with an underscore, form the key under which the options
        /// are stored in the browser.
        /// </summary>
        public string FormID { get; set; }
        public string ValidatorID { get; set; }

        /// <summary>
        /// Assembly is loaded through AssemblyLoader, and Type is the full type name looked up in
        /// it.
        /// </summary>
        public string Assembly { get; set; }
        public string Type { get; set; }

        protected override void RenderContents(System.Web.UI.HtmlTextWriter output)
        {
            AssemblyLoader loader = AssemblyLoader.GetAssemblyLoader();
            Assembly assembly = loader.Load(this.Assembly);
            System.Type type = assembly.GetType(this.Type);

            if (type != null)
            {
                Dictionary<string, object> rules = new Dictionary<string, object>();
                Dictionary<string, object> messages = new Dictionary<string,object>();

                // Collects base names that occurred more than once, for the renaming below.
                List<string> duplicateRules = new List<string>();
                m_GetProperties(type, rules, messages, duplicateRules);

                // We need to handle inherited classes with the same properties (aka reimplementations)
                foreach (string ruleName in duplicateRules)
                {
                    // Example: two properties named Email give Email and Email2; here Email is
                    // moved to Email1, so the group reads Email1, Email2.
                    object rule = rules[ruleName];
                    object message = messages[ruleName];

                    rules.Remove(ruleName);
                    messages.Remove(ruleName);

                    
                    rules.Add(ruleName + "1", rule);
                    messages.Add(ruleName + "1", message);
                }

                Dictionary<string, object> options = new Dictionary<string, object>();
                options.Add("rules", rules);
                options.Add("messages", messages);

                // The script below reads tmp.result, matching the name passed to the wrapper here.
                SerializationWrapper wrapper = new SerializationWrapper(options, "result");
                JsonTextWriter writer = new JsonTextWriter();
                Json.Serialize(wrapper, writer);
                StringBuilder sb = new StringBuilder();


                sb.Append("<script type=\"text/javascript\">");
                // The self-invoking function keeps tmp out of the page's global scope.
                sb.Append("(function() {");
                {
                    sb.Append("var tmp = " + writer.ToString() + ";");
                    sb.Append("Privitix.Validation.validateOptions['" + this.FormID + "_" + this.ValidatorID + "'] = tmp.result;");
                    sb.Append("delete tmp;");
                }
                sb.Append("})();");
                sb.Append("</script>");
                output.Write(sb.ToString());
            }
        }

        /// <summary>
        /// Nested validatable properties are flattened into the same dictionaries, which is how
        /// names can collide. Two client attributes with the same ClientKey on one property make
        /// Add throw.
        /// </summary>
        private void m_GetProperties(System.Type type, Dictionary<string, object> rules, Dictionary<string, object> messages, List<string> duplicates)
        {
            foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (typeof(IValidatable).IsAssignableFrom(pi.PropertyType))
                {
                    m_GetProperties(pi.PropertyType, rules, messages, duplicates);
                }
                else
                {
                    Dictionary<string, object> propertyValidationRules = new Dictionary<string, object>();
                    Dictionary<string, string> propertyValidationMessages = new Dictionary<string, string>();

                    // inherit is true, so attributes declared on an overridden base property count
                    // as well; each element is a ClientValidationAttribute, so the cast below
                    // holds.
                    object[] atts = pi.GetCustomAttributes(typeof(ClientValidationAttribute), true);
                    foreach (ValidationAttribute att in atts)
                    {
                        ClientValidationAttribute catt = (ClientValidationAttribute)att;

                        propertyValidationRules.Add(catt.ClientKey, catt.ClientValue);
                        // The message entry stores the attribute's Key, not a message text.
                        propertyValidationMessages.Add(catt.ClientKey, catt.Key);
                    }

                    if (propertyValidationRules.Count > 0 && propertyValidationMessages.Count > 0)
                    {
                        string name = m_GetMemberName(rules, messages, duplicates, pi);

                        rules.Add(name, propertyValidationRules);
                        messages.Add(name, propertyValidationMessages);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the plain name, then suffixes 2 to 9 while either dictionary already holds the
        /// name. Example: with Email taken, the loop sets Email2 and leaves i at 3, so Email is
        /// recorded as a duplicate; with no clash i stays 2 and nothing is recorded. The loop ends
        /// at i == 10 and returns the last name tried.
        /// </summary>
        private string m_GetMemberName(Dictionary<string, object> rules, Dictionary<string, object> messages, List<string> duplicates, PropertyInfo pi)
        {
            // It might be that rules/messages contains the key: "baseName" or "baseName1", etc.

            string baseName = Reflection.GetMemberName(pi);
            string memName = baseName;

            int i;
            for (i=2; (rules.ContainsKey(memName) || messages.ContainsKey(memName)) && i < 10; i++)
                memName = baseName + i;

            if (i > 2)
            {
                if (!duplicates.Contains(baseName))
                    duplicates.Add(baseName);
            }

            return memName;
        }

        /// <summary>
        /// Skips WebControl's outer tag, so only the script is written.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderContents(writer);
        }

        #region Properties
        #endregion
    }
}
