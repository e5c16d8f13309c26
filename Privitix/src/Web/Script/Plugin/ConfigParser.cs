/*
 * Reads a plugin's XML configuration with a forward-only XmlReader. ParsePlugin collects the
 * plugin's metadata, activator, script pages, script files, web services, privileges and flag
 * notifier operations into local lists and returns them as one ScriptPluginBag. ParseSettings
 * reads the same kind of file but keeps only ScriptSetting elements, returned as
 * ScriptSettingsItemBag items. Both methods demand exactly one ScriptPlugin element, ignore
 * everything outside it, turn failures inside the read loop into InvalidDataException naming the
 * file, and close the reader in finally. The static logger is the only shared state, and only
 * ParseSettings writes to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Configuration.Assemblies;
using Privitix.Directory;
using NLog;

namespace Privitix.Web.Script.Plugin
{
    /// <summary>
    /// A kind of static class that can parse the XML plugin configuration file.
    /// </summary>
    public class ConfigParser
    {
        /// <summary>
        /// Default logger object is created
        /// </summary>
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Parses the config XML file and returns all the data as a object hierarchy of ScriptPluginsBag
        /// </summary>
        /// <param name="strXmlFilePath">Path to the xml file</param>
        /// <param name="strVirtualScriptPath">Pluginpath relative to the webroot</param>
        /// <returns>Object hierarchy of ScriptPluginsBag</returns>
        public static ScriptPluginBag ParsePlugin(string strXmlFilePath, string strVirtualScriptPath)
        {
            // Repeated child elements are gathered here in document order; they become arrays at
            // the return, so a file without, say, any ScriptPage element yields an empty array
            // rather than null.
            var scriptFileList = new List<ScriptFileBag>();
            var scriptPageList = new List<ScriptPageBag>();
            var webServiceList = new List<WebServiceBag>();
            var privilegeList = new List<ScriptPrivilegeBag>();
            var flagnotifieroperationsList = new List<ScriptFlagNotifierOperationBag>();

            // Single-valued plugin fields keep these defaults when their element is absent, and a
            // repeated element overwrites the earlier value, so the last one in the file wins.
            string strName = null;
            string strCategory = null;
            string strDescription = null;
            string strActivatorAssemblyName = null;
            string strActivatorTypeName = null;
            int iLoadOrder = 0;
            bool bMobilePlugin = false;
            // Stays null when the file has no Version element; LoadOrder likewise stays 0 and the
            // mobile flag false.
            Version version = null;

            // Tracks whether a ScriptPlugin element was seen; a second one in the same file is an
            // error, and none at all is reported after parsing.
            bool pluginIsConfigured = false;

            /* Create the XmlReader object. */
            XmlReader reader = XmlReader.Create(strXmlFilePath);
            // Trailing slashes are stripped so the later joins always insert exactly one "/",
            // giving "/scripts/p/" plus "a.js" as "/scripts/p/a.js".
            strVirtualScriptPath = strVirtualScriptPath.TrimEnd(new char[] { '/', '\\' });
            // Only the file name of the XML path is kept, for example "plugin.xml" under virtual
            // path "/scripts/p/" becomes "/scripts/p/plugin.xml".
            string xmlRealPath = strVirtualScriptPath + "/" + Path.GetFileName(strXmlFilePath);
            
            // Everything thrown in this block, including the explicit InvalidDataException checks,
            // reaches the catch below and is rewrapped with the file path.
            try
            {
                // A forward-only reader: each nested loop reads until its own end element, so an
                // unclosed child element swallows the rest of the document.
                while (reader.Read())
                {
                    // Only the ScriptPlugin element starts real parsing; any elements before it or
                    // after its end tag are read past without effect.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ScriptPlugin")
                    {
                        if (pluginIsConfigured)
                            throw new InvalidDataException(string.Format("Only one ScriptPlugin allowed in file {0}", strXmlFilePath));
                        pluginIsConfigured = true;

                        // Reads the plugin's content until the ScriptPlugin end tag; names are
                        // matched by LocalName only, so namespace prefixes make no difference.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // End tags of simple elements such as Name reach this loop too,
                                // but they match neither branch and are skipped; elements inside
                                // unknown wrappers are still visited, so a Name nested in an
                                // unrecognised element would set the plugin name.
                                if (reader.LocalName == "Name")
                                {
                                    // ReadString returns the element's text, so an empty Name
                                    // element gives an empty string rather than leaving the value
                                    // null.
                                    strName = reader.ReadString().Trim();
                                }
                                else if (reader.LocalName == "Category")
                                {
                                    strCategory = reader.ReadString().Trim();
                                }
                                else if (reader.LocalName == "Description")
                                {
                                    strDescription = reader.ReadString().Trim();
                                }
                                else if (reader.LocalName == "Version")
                                {
                                    // A malformed Version or LoadOrder throws and is rewrapped
                                    // below as an InvalidDataException naming the file.
                                    version = new Version(reader.ReadString().Trim());
                                }
                                else if (reader.LocalName == "LoadOrder")
                                {
                                    // For example "10" gives 10, while "1.5", an empty element or
                                    // a number beyond int range throws and aborts the whole file.
                                    iLoadOrder = int.Parse(reader.ReadString().Trim());
                                }
                                else if (reader.LocalName == "IsMobilePlugin")
                                {
                                    // The mere presence of IsMobilePlugin marks the plugin as
                                    // mobile; its content is ignored.
                                    bMobilePlugin = true;
                                }
                                else if (reader.LocalName == "Activator")
                                {
                                    // Reads the Activator's children until its own end tag; both
                                    // names are optional and stay null when missing.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "AssemblyName")
                                            {
                                                strActivatorAssemblyName = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "TypeName")
                                            {
                                                strActivatorTypeName = reader.ReadString().Trim();
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "Activator")
                                        {
                                            // Control returns to the ScriptPlugin loop, which
                                            // continues with the element after Activator.
                                            break;
                                        }
                                    }
                                }
                                else if (reader.LocalName == "ScriptPage")
                                {
                                    // Fresh locals for each ScriptPage, so values never leak from
                                    // one page to the next.
                                    string applicationBo = null;
                                    string pageName = null;

                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "ApplicationBoType")
                                            {
                                                applicationBo = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "PageName")
                                            {
                                                pageName = reader.ReadString().Trim();
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "ScriptPage")
                                        {
                                            break;
                                        }
                                    }

                                    // A page is added even when ApplicationBoType or PageName was
                                    // missing, carrying null for the missing part.
                                    scriptPageList.Add(new ScriptPageBag(applicationBo, pageName));
                                }
                                else if (reader.LocalName == "ScriptFile")
                                {
                                    // Reset for each ScriptFile element, so a file without its own
                                    // LoadOrder gets 0 and not the previous file's value.
                                    string url = null;
                                    string language = null;
                                    int loadorder = 0; //Default load order is 0
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "Url")
                                            {
                                                url = reader.ReadString().Trim();
                                                // Absolute URLs containing "://" are kept as they
                                                // are; anything else is treated as a file relative
                                                // to the plugin's script folder.
                                                if (url != null && url.Contains("://")) { } // Nothing to do
                                                else
                                                {
                                                    // A ScriptFile Url element that is empty yields an
                                                    // empty string, which becomes the folder path
                                                    // followed by "/".
                                                    url = url.Replace("\\", "/"); //Ensure relative file path forward slashed only
                                                    url = strVirtualScriptPath + "/" + url; // Url setting was a file and not an absolute Url, make sure it is always relative to script root
                                                }
                                            }
                                            else if (reader.LocalName == "Language")
                                            {
                                                language = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "LoadOrder")
                                            {
                                                // This LoadOrder is consumed by the ScriptFile loop,
                                                // so it sets only the file's order and never
                                                // overwrites the plugin-level iLoadOrder read in the
                                                // outer loop.
                                                loadorder = int.Parse(reader.ReadString().Trim());
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "ScriptFile")
                                        {
                                            break;
                                        }
                                    }
                                    // A ScriptFile with no Url element is still added, with a null
                                    // url.
                                    scriptFileList.Add(new ScriptFileBag(url, language, loadorder));
                                }
                                else if (reader.LocalName == "WebService")
                                {
                                    // Per-service locals; any of the four may stay null, and the
                                    // service is still added below.
                                    string url = null;
                                    string debugUrl = null;
                                    string senderNamespace = null;
                                    string method = null;

                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "Url")
                                            {
                                                url = reader.ReadString().Trim();
                                                // Web service URLs only get their backslashes
                                                // normalised; unlike script files they are not
                                                // prefixed with the script folder.
                                                if (url != null && !url.Contains("://")) url = url.Replace("\\", "/");
                                            }
                                            else if (reader.LocalName == "DebugUrl")
                                            {
                                                debugUrl = reader.ReadString().Trim();
                                                if (debugUrl != null && !debugUrl.Contains("://")) debugUrl = debugUrl.Replace("\\", "/");
                                            }
                                            else if (reader.LocalName == "Namespace")
                                            {
                                                senderNamespace = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "Method")
                                            {
                                                // Method and Namespace are stored exactly as written
                                                // after trimming, with no further checks here.
                                                method = reader.ReadString().Trim();
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "WebService")
                                        {
                                            break;
                                        }
                                    }

                                    // Each WebService element produces one bag, in document order.
                                    webServiceList.Add(new WebServiceBag(url, debugUrl, senderNamespace, method));
                                }
                                else if (reader.LocalName == "Privileges")
                                {
                                    // Walks the Privileges container until its end tag; only
                                    // Privilege children are read, any other element inside is
                                    // ignored.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "Privilege")
                                            {
                                                // Defaults per privilege: Managable starts true,
                                                // ApplicationLocalObjects false, and Tags null when
                                                // no Tags element is given.
                                                string privilegeName = null;
                                                string privilegeDescription = null;
                                                bool managable = true;
                                                string[] privilegeTags = null;
                                                string readerType = null;
                                                string readerAssembly = null;
                                                string kind = null;
                                                string applicationbo = null;
                                                bool applicationLocalObjects = false;
                                                string addToRolesWithPrivilege = null;

                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        // This Name belongs to the privilege; the inner loop
                                                        // consumes it, so it never replaces the plugin name
                                                        // held in strName.
                                                        if (reader.LocalName == "Name")
                                                        {
                                                            privilegeName = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "Description")
                                                        {
                                                            privilegeDescription = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "Managable")
                                                        {
                                                            // A Managable value that fails to parse leaves it
                                                            // false, not the default true, because TryParse
                                                            // writes false on failure.
                                                            bool.TryParse(reader.ReadString().Trim(), out managable);
                                                        }
                                                        else if (reader.LocalName == "Tags")
                                                        {
                                                            // Tags are split on commas without trimming, so "a,
                                                            // b" yields "a" and " b".
                                                            privilegeTags = reader.ReadString().Trim().Split(',');
                                                        }
                                                        else if (reader.LocalName == "ReaderType")
                                                        {
                                                            readerType = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "ReaderAssembly")
                                                        {
                                                            readerAssembly = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "Kind")
                                                        {
                                                            kind = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "ApplicationBoType")
                                                        {
                                                            applicationbo = reader.ReadString().Trim();
                                                        }
                                                        else if (reader.LocalName == "ApplicationLocalObjects")
                                                        {
                                                            // bool.TryParse accepts "true" or "false" in any
                                                            // letter case; anything else, including "1" or
                                                            // "yes", gives false, which is also the default
                                                            // here.
                                                            bool.TryParse(reader.ReadString().Trim(), out applicationLocalObjects);
                                                        }
                                                        else if (reader.LocalName == "AddToRolesWithPrivilege")
                                                        {
                                                            addToRolesWithPrivilege = reader.ReadString().Trim();
                                                        }
                                                    }
                                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "Privilege")
                                                    {
                                                        // Ends one Privilege; the enclosing loop then looks
                                                        // for the next Privilege or the Privileges end tag.
                                                        break;
                                                    }
                                                }
                                                // The privilege is tied to the plugin name read so
                                                // far, so Name must come before Privileges in the
                                                // file to be filled in.
                                                privilegeList.Add(new ScriptPrivilegeBag(privilegeName, privilegeDescription, strName, managable, privilegeTags, readerType, readerAssembly, kind, applicationbo, applicationLocalObjects, addToRolesWithPrivilege));
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "Privileges")
                                        {
                                            break;
                                        }
                                    }
                                }
                                else if (reader.LocalName == "FlagNotifierOperations")
                                {
                                    // Walks the FlagNotifierOperations container until its end
                                    // tag, building one bag per FlagNotifierOperation child.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "FlagNotifierOperation")
                                            {
                                                // Starts as an empty string, so an operation without
                                                // Name under plugin "Fleet" becomes "Fleet."; if the
                                                // plugin Name came later in the file, strName is
                                                // still null and "Alert" becomes ".Alert".
                                                string strFNOName = "";

                                                while (reader.Read())
                                                {
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        if (reader.LocalName == "Name")
                                                        {
                                                            strFNOName = reader.ReadString().Trim();
                                                        }
                                                    }
                                                    else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "FlagNotifierOperation")
                                                    {
                                                        break;
                                                    }
                                                }

                                                // Operation names are qualified with the plugin
                                                // name, for example plugin "Fleet" and operation
                                                // "Alert" give "Fleet.Alert"; this also depends on
                                                // Name appearing earlier.
                                                flagnotifieroperationsList.Add(new ScriptFlagNotifierOperationBag(strName + "." + (strFNOName)));
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "FlagNotifierOperations")
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "ScriptPlugin")
                            {
                                // Leaving here hands control back to the outer loop, which keeps
                                // reading the rest of the document so that a second ScriptPlugin
                                // is still caught.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Every parse failure, including the duplicate ScriptPlugin check above, is
                // rethrown as InvalidDataException with the file path.
                throw new InvalidDataException(string.Format("Could not parse xml file {0}", strXmlFilePath), e);
            }
            finally
            {
                // Closing in finally releases the file even when parsing throws.
                reader.Close();
            }

            // Checked after the reader is closed and outside the try, so this error reaches the
            // caller unwrapped with its own message.
            if (!pluginIsConfigured)
                throw new InvalidDataException(string.Format("No ScriptPlugin tag found in file {0}", strXmlFilePath));

            // The id is always 0 here and the path recorded is the XML file's location under the
            // virtual script path.
            return new ScriptPluginBag(0, strName, strCategory, strDescription, xmlRealPath, strActivatorAssemblyName,
                strActivatorTypeName, version, iLoadOrder, scriptPageList.ToArray(), scriptFileList.ToArray(),
                webServiceList.ToArray(), privilegeList.ToArray(), flagnotifieroperationsList.ToArray(), bMobilePlugin);
        }

        /// <summary>
        /// Converts XML to an array of ScriptSettingsItemBag's 
        /// </summary>
        /// <param name="strXmlFilePath">XML file with the ScriptSettings configuration</param>
        /// <param name="strVirtualScriptPath">The script folder virtual path</param>
        /// <returns>An array of the configuration settings to add</returns>
        public static ScriptSettingsItemBag[] ParseSettings(string strXmlFilePath, string strVirtualScriptPath)
        {
            // The script path is not used; this overload only forwards to the one-argument
            // version.
            return ConfigParser.ParseSettings(strXmlFilePath);
        }

        /// <summary>
        /// Converts XML to an array of ScriptSettingsItemBag's 
        /// </summary>
        /// <param name="strXmlFilePath">XML file with the ScriptSettings configuration</param>
        /// <returns>An array of the configuration settings to add</returns>
        public static ScriptSettingsItemBag[] ParseSettings(string strXmlFilePath)
        {
            // Collects only the settings that pass the required-field check; other plugin elements
            // such as Name or ScriptFile are ignored by this method.
            var scriptSettingsList = new List<ScriptSettingsItemBag>();
            
            // Same one-ScriptPlugin rule as ParsePlugin: a second one throws, none at all is
            // reported after reading.
            var pluginIsConfigured = false;

            /* Create the XmlReader object. */
            var reader = XmlReader.Create(strXmlFilePath);

            try
            {
                while (reader.Read())
                {
                    // As in ParsePlugin, only content inside the single ScriptPlugin element is
                    // examined.
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ScriptPlugin")
                    {
                        if (pluginIsConfigured)
                            throw new InvalidDataException(string.Format("Only one ScriptPlugin allowed in file {0}", strXmlFilePath));
                        pluginIsConfigured = true;

                        // Reads until the ScriptPlugin end tag; ScriptSetting elements are picked
                        // up wherever they sit inside it.
                        while (reader.Read())
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Each ScriptSetting is read by its own loop, which ends at the
                                // matching end tag through the break below.
                                if (reader.LocalName == "ScriptSetting")
                                {
                                    string scriptSettingKey = null;
                                    string scriptSettingValue = null;
                                    string scriptSettingValueType = null;
                                    string scriptSettingNamespace = null;
                                    string scriptSettingDescription = null;
                                    string scriptSettingBOType = null;
                                    bool scriptSettingVisible = false;
                                    // A list because ScriptSettingCategory may repeat; an item
                                    // with no categories ends up with an empty array.
                                    var scriptSettingCategories = new List<string>();
                                    // Defaults for one ScriptSetting; they are reset for each
                                    // ScriptSetting element.
                                    var overrideExistingValue = false;

                                    // Runs until the ScriptSetting end tag; child end tags such as
                                    // the one of ScriptSettingKey pass through the EndElement
                                    // branch without effect.
                                    while (reader.Read())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element)
                                        {
                                            if (reader.LocalName == "ScriptSettingKey")
                                            {
                                                scriptSettingKey = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingValue")
                                            {
                                                scriptSettingValue = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingValueType")
                                            {
                                                scriptSettingValueType = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingNamespace")
                                            {
                                                scriptSettingNamespace = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingDescription")
                                            {
                                                scriptSettingDescription = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingBOType")
                                            {
                                                scriptSettingBOType = reader.ReadString().Trim();
                                            }
                                            else if (reader.LocalName == "ScriptSettingVisible")
                                            {
                                                // Missing ScriptSettingVisible leaves the setting
                                                // hidden, since the default above is false.
                                                var scriptSettingVisibleAsString = reader.ReadString().Trim();
                                                // Unparseable boolean text leaves the flag false.
                                                bool.TryParse(scriptSettingVisibleAsString, out scriptSettingVisible);
                                            }
                                            else if (reader.LocalName == "ScriptSettingCategory")
                                            {
                                                var category = reader.ReadString().Trim();
                                                // Blank category elements are dropped, so
                                                // "<ScriptSettingCategory> </ScriptSettingCategory>"
                                                // adds nothing.
                                                if (!string.IsNullOrEmpty(category))
                                                {
                                                    //multiple categories is allowed
                                                    scriptSettingCategories.Add(category);
                                                }
                                            }
                                            else if (reader.LocalName == "ScriptSettingOverrideExistingValue")
                                            {
                                                var strOverrideExistingValue = reader.ReadString().Trim();
                                                // Only text that bool.TryParse accepts as true turns
                                                // override on; anything else leaves it false.
                                                bool.TryParse(strOverrideExistingValue, out overrideExistingValue);
                                            }
                                        }
                                        else if (reader.NodeType == XmlNodeType.EndElement)
                                        {
                                            // Any other end element inside a ScriptSetting is
                                            // ignored; only the ScriptSetting end tag finishes the
                                            // item.
                                            if (reader.LocalName == "ScriptSetting")
                                            {
                                                // Key, value type, namespace and BO type are
                                                // required; a setting missing any of them aborts the
                                                // whole file rather than being skipped.
                                                if (!string.IsNullOrEmpty(scriptSettingKey) &&
                                                    !string.IsNullOrEmpty(scriptSettingValueType) &&
                                                    !string.IsNullOrEmpty(scriptSettingNamespace) &&
                                                    !string.IsNullOrEmpty(scriptSettingBOType))
                                                {
                                                    // Stays null for a non-string type with an empty
                                                    // value, for example value type "System.Int32" and
                                                    // empty ScriptSettingValue.
                                                    object value = null;

                                                    // An empty value stays null except for string
                                                    // settings, which get an empty string instead.
                                                    if (!string.IsNullOrEmpty(scriptSettingValue))
                                                        value = Privitix.DAO.DAOBase.GetTypedValue(scriptSettingValue, scriptSettingValueType);
                                                    else if (scriptSettingValueType == typeof(string).FullName)
                                                        value = string.Empty;

                                                    // The settings id is always 0 here.
                                                    var setting = new SettingsItem(0, scriptSettingKey, scriptSettingValueType, value, scriptSettingDescription, scriptSettingNamespace, scriptSettingCategories.ToArray(), scriptSettingBOType, scriptSettingVisible);
                                                    // Pairs the setting with its override flag so the
                                                    // caller can tell whether an existing stored value
                                                    // should be replaced.
                                                    var setting_bag = new ScriptSettingsItemBag(setting, overrideExistingValue);
                                                    scriptSettingsList.Add(setting_bag);
                                                }
                                                else
                                                {
                                                    // The error is logged before throwing; the catch
                                                    // below then rewraps it, so the caller sees "Could
                                                    // not parse xml file" with this exception as the
                                                    // inner one.
                                                    ConfigParser.m_nlog.Error("The XML element ScriptSetting did not contain all required information. Required data is: ScriptSettingKey, ScriptSettingValueType, ScriptSettingNamespace, ScriptSettingBOType");
                                                    throw new InvalidDataException("The XML element ScriptSetting did not contain the required information.");
                                                }
                                                // Leaves the per-setting loop only after the item is
                                                // added or rejected, returning to the search for the
                                                // next ScriptSetting.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "ScriptPlugin")
                            {
                                // After the ScriptPlugin end tag the outer loop keeps reading so
                                // that a duplicate ScriptPlugin still triggers the error above.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including the required-field and duplicate-plugin errors,
                // becomes an InvalidDataException naming the file, with the cause kept as the
                // inner exception.
                throw new InvalidDataException(string.Format("Could not parse xml file {0}", strXmlFilePath), ex);
            }
            finally
            {
                // Runs on success and failure alike, so the file is released before any exception
                // leaves the method.
                reader.Close();
            }

            // Outside the try, so this error is not rewrapped and reaches the caller as thrown.
            if (!pluginIsConfigured)
                throw new InvalidDataException(string.Format("No ScriptPlugin tag found in file {0}", strXmlFilePath));

            // A ScriptPlugin with no ScriptSetting elements gives an empty array, not null.
            return scriptSettingsList.ToArray();
        }//endmethod
    }
}
