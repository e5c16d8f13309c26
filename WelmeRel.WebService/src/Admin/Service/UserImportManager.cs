/*
 * Imports users from a CSV stream into one application, using a user type (template) to supply
 * defaults for every imported user. Process parses the stream with CsvUserParser and checks
 * device, accumulator and custom field settings against the first parsed row. It then builds a
 * single base UserBag from the template through m_createBaseUser and m_createDevice, and checks
 * the session's edit privileges. That one bag is overwritten with each row's values and saved
 * through the lazily created UserFacade. Failures for single rows are collected into a rejected
 * list rather than stopping the run, and the outcome is returned as a UserImport.JsonResponse.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Privitix.DAO;
using WelmeRel.Admin.Service.ViewBags;
using WelmeRel.Online.Accumulator;
using NLog;
using Privitix.Directory;
using WelmeRel.Online.Directory;
using Privitix.Templating;
using WelmeRel.CustomFields;

namespace WelmeRel.Admin.Service
{
    public class UserImportManager
    {
        /// <summary>
        /// CSV source handed to CsvUserParser in Process; it is read once, so Process is meant to
        /// run once per instance.
        /// </summary>
        Stream m_stream;
        
        /// <summary>
        /// Created on first use by the UserFacade property; null until then.
        /// </summary>
        UserFacade m_userFacade = null;
        /// <summary>
        /// Supplies the application ID, the privilege checks, locale strings, measurement
        /// conversion and time zone for the whole import.
        /// </summary>
        Session m_session;
        /// <summary>
        /// The chosen user type: its Items hold template values keyed by names such as
        /// "device1.deviceDefinitionID", "roles" or "tags", and its ID and Name are used for the
        /// base user and for error text.
        /// </summary>
        UserTemplateBag m_lstUserTemplateBag;

        /// <summary>
        /// Lazily creates a JsonUserFacade on first access and returns the same instance
        /// afterwards; being protected virtual, a subclass can return a different facade.
        /// </summary>
        protected virtual UserFacade UserFacade
        {
            get
            {
                if (m_userFacade == null)
                {
                    m_userFacade = new json.JsonUserFacade();
                }
                return m_userFacade;
            }
        }

        private Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only stores its arguments; no parsing or validation happens until Process is called.
        /// </summary>
        public UserImportManager(Stream inputStream, UserTemplateBag lstUserTemplateBag, Session session)
        {
            m_stream = inputStream;
            m_session = session;
            m_lstUserTemplateBag = lstUserTemplateBag;
        }

        /// <summary>
        /// Runs the whole import in stages: parse, check the first row, build and authorize the
        /// base user, validate accumulators and custom fields, then save row by row. A CSV error is
        /// returned as ErrorMessage. A save error for one row only adds a rejected entry. Errors
        /// from the device check, the privilege assertions, the template lookup or the first-row
        /// validation are thrown and leave the method.
        /// </summary>
        public UserImport.JsonResponse Process()
        {
            // IIS will timeout after 90 seconds (can be configured using aspnet_regiis
            // But IIS 7.5 does not allow editing applicationHost.config.
            // setting IIS max execution time cannot be done either as executionTimeout is a forbidden attribute.
            // Currently using a less than default value, i.e 80 seconds.
            TimeSpan timeout = TimeSpan.FromSeconds(80);
            // Started before parsing, so the 80 second budget also counts parse and validation
            // time, not just saving.
            Stopwatch timer = Stopwatch.StartNew();
            
            List<ImportUser> importUsers;
            // Counts only rows whose save call returned without throwing; used in both the timeout
            // and the final "{0} of {1}" detail.
            int usersImported = 0;
            List<string> rejected = new List<string>();

            // Check user csv file

            CsvUserParser csvUserParser;
            // Both catch blocks build the same response: "Error: " plus the message, with the
            // inner exception's message in parentheses when there is one. For example, an inner
            // message "bad quote" gives "Error: <message> (bad quote)". The text is logged and
            // returned, and no user is saved.
            try
            {
                csvUserParser = new CsvUserParser(m_stream);
                importUsers = csvUserParser.Parse();
            }
            catch (UserImportException ex)
            {
                string innerMessage = ex.InnerException != null ? " (" + ex.InnerException.Message + ")" : "";
                var errorResponse = new UserImport.JsonResponse();
                errorResponse.ErrorMessage = "Error: " + ex.Message + innerMessage;
                m_nlog.Error("Invalid CSV file during users import: " + ex.Message + innerMessage);
                return errorResponse;
            }
            catch (Exception ex)
            {
                string innerMessage = ex.InnerException != null ? " (" + ex.InnerException.Message + ")" : "";
                var errorResponse = new UserImport.JsonResponse();
                errorResponse.ErrorMessage = "Error: " + ex.Message + innerMessage;
                m_nlog.Error("Invalid CSV file during users import: " + ex.Message + innerMessage);
                return errorResponse;
            }

            
            // Check device settings 

            if(importUsers.Count>0)
            {
                // Only the first row is checked here; it stands in for the whole file when
                // deciding which device slots need a device definition.
                ImportUser u = importUsers[0];

                // Walks Device1, Device2 and Device3 by building the property name from k, so k =
                // 0 reads "Device1" and looks up "device1.deviceDefinitionID".
                for (int k = 0; k < 3; k++)
                {
                    ImportUserDevice importUserDevice = (ImportUserDevice)u.GetType().GetProperty("Device" + (k + 1))
                                                                      .GetValue(u, null);

                    // A slot without an IMEI in the first row needs no definition, so it is
                    // skipped.
                    if (importUserDevice.IMEI == null)
                        continue;

                    UserTemplateItemBag itemBag;
                    // The slot is rejected when the template has no definition item for it or its
                    // default value is null or empty.
                    if (!m_lstUserTemplateBag.Items.TryGetValue("device" + (k + 1) + ".deviceDefinitionID", out itemBag) ||
                        string.IsNullOrEmpty((string)itemBag.DefaultValue))
                    {
                        string message = m_session.Locale.Lang["VehicleTracker"].Server["USER_IMPORT_NO_DEVICE"];

                        // Thrown outside any try block, so it leaves Process as an exception
                        // instead of becoming an error response.
                        throw new UserImportException(message);
                    }
                }
            }
            

            // Validate user type (template) settings

            UserBag userBase = m_createBaseUser(m_lstUserTemplateBag.Items, m_session.ApplicationID, m_lstUserTemplateBag.ID);

            // Both checks run after the base user is built because the per-role check needs the
            // role IDs that m_createBaseUser decoded from the template.
            m_session.AssertApplicationPrivileges("_EditUsers");

            int roleID;
            foreach (string id in userBase.Roles)
            {
                // Roles hold ObjectIDs as strings (see m_createBaseUser), so each must convert to
                // an int; roleID is reused below as a loop index.
                roleID = Convert.ToInt32(id);
                m_session.AssertApplicationPrivilege("_EditUsers", roleID);
            }

            // Template defaults captured before the loop, because the loop overwrites these same
            // fields on userBase for every row.
            double? defaultFuelConsumption = userBase.Details.ExpectedFuelConsumption;

            string defaultMarkerColor = userBase.MarkerColor;

            string defaultDescription = userBase.Details.Description;
            
            // Maps a list custom field's label to its own map from option key to stored value;
            // only custom fields of type "List" get an entry.
            Dictionary<string, Dictionary<string, string>> customFieldsSelection = new Dictionary<string, Dictionary<string, string>>();

            foreach (CustomFieldTemplateItemBag item in userBase.CustomFieldsValues)
            {
                if (item.Type == "List")
                {
                    Dictionary<string, string> customField = new Dictionary<string, string>();
                    // The argument is turned into a char array, so the default value is split at
                    // each occurrence of any of those characters, and the pieces are then read in
                    // pairs.
                    string[] rows = item.DefaultValue.Split("\\<(.*?)\\>".ToCharArray());
                    // Pairs each odd index with the piece before it, the earlier piece being the
                    // key; the loop stops before the last piece, so 5 pieces give pairs (0,1) and
                    // (2,3) and piece 4 is unused. Dictionary.Add throws on a repeated key.
                    for (roleID = 1; roleID < rows.Length - 1; roleID += 2)
                        customField.Add(rows[roleID - 1], rows[roleID]);
                    
                    // Keyed by label, which is also how CSV columns name custom fields below.
                    customFieldsSelection.Add(item.Label, customField);
                }
            }

            // Validate accumulators

            Dictionary<string, AccumulatorType> importAccumulators = new Dictionary<string, AccumulatorType>();

            // Accumulator and custom field columns are validated on the first row only; later rows
            // are assumed to carry the same columns.
            ImportUser  validationUser = importUsers.Count > 0 ? importUsers[0] : null;

            if (validationUser != null)
            {
                foreach(var kvp in validationUser.Accumulators)
                {
                    AccumulatorTypeReader reader =  new AccumulatorTypeReader();
                    List<AccumulatorType> types = new List<AccumulatorType>(reader.GetByName(kvp.Key));
                    // A type matches only if it is global (ApplicationID 0) or belongs to this
                    // application and its name equals the column name exactly, so "odometer" does
                    // not match "Odometer".
                    AccumulatorType type = types.Find(p => (p.ApplicationID == 0 || p.ApplicationID == m_session.ApplicationID) && p.Name.Equals(kvp.Key));
                    if(type != null)
                    {
                        importAccumulators.Add(kvp.Key, type);
                    }
                    else
                    {
                        // Accumulator does not exist
                        throw new NotFoundException( string.Format(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server[
                            "Accumulator type {0} not found. Accumulator Type names are case sensitive."], kvp.Key));
                    }
                }

                // Every custom field column in the first row must name a field of the user type;
                // an unknown label aborts the whole import.
                foreach (var kvp in validationUser.CustomFields)
                {
                    CustomFieldTemplateItemBag customField = userBase.CustomFieldsValues.Find(item => item.Label == kvp.Key);

                    if (customField == null)
                    {
                        string message = m_session.Locale.Lang["VehicleTracker"].Server["Custom field {0} was not found in {1} User Type."];
                        throw new UserImportException(string.Format(message, kvp.Key, m_lstUserTemplateBag.Name));
                    }
                }
            }
            
            // Save import users
            foreach (ImportUser importUser in importUsers)
            {
                // Everything inside this try is per row: any exception, including a
                // UserImportException thrown below, rejects only this row and the loop moves on.
                try
                {
                    // Checked at the start of each row, so a row already begun is allowed to
                    // finish even if it runs past the limit.
                    if (timer.Elapsed > timeout)
                    {
                        // This response sets Message to the timeout text instead of "OK", so a
                        // caller can tell a partial run from a complete one.
                        var errorResponse = new UserImport.JsonResponse();
                        errorResponse.Message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["USER_IMPORT_IIS_TIMEOUT"];
                        errorResponse.Detail = string.Format(Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["{0} of {1} users imported"], usersImported, importUsers.Count);
                        // Add the remaining users to the list of rejected users
                        for (int i = importUsers.FindIndex(u => u == importUser); i < importUsers.Count; i++)
                        {
                            // FindIndex compares references, so it finds this exact row; rows from
                            // it to the end are all rejected, on top of rows already rejected
                            // earlier.
                            string message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["{0} was not imported due to IIS timeout"];
                            rejected.Add(string.Format(message, importUsers[i].Username));
                        }
                        errorResponse.Rejected = rejected.ToArray();
                        return errorResponse;
                    }

                    // Map from CSV to User Template
                    userBase.Details.Username = importUser.Username;
                    // userBase is one shared object: each row overwrites these fields before
                    // saving, and anything this loop does not assign keeps the value left by the
                    // previous row.
                    userBase.Details.Name = importUser.Name;
                    userBase.Details.Surname = importUser.Surname;
                    userBase.Details.PhoneNumber = importUser.PhoneNumber;
                    userBase.Details.Email = importUser.Email;
                    userBase.DriverInfo.DriverID = importUser.DriverInfo.DriverID;
                    // Empty description or marker color in the CSV falls back to the template
                    // default captured before the loop.
                    userBase.Details.Description = string.IsNullOrEmpty(importUser.Description) ? defaultDescription : importUser.Description;
                    userBase.MarkerColor = string.IsNullOrEmpty(importUser.MarkerColor) ? defaultMarkerColor : importUser.MarkerColor;
                    // A CSV fuel figure is converted with the session locale's measurement setting
                    // for the "REPORT_FUEL_CONSUMPTION" key; when the CSV gives none, the template
                    // default is used unchanged.
                    userBase.Details.ExpectedFuelConsumption = importUser.ExpectedFuelConsumption.HasValue ? (double?)(m_session.Locale.Measurement.InverseConvert("REPORT_FUEL_CONSUMPTION", importUser.ExpectedFuelConsumption.Value).Value) : defaultFuelConsumption;
                    
                    foreach (var kvp in importAccumulators)
                    {
                        // Only accumulators that already exist on the base user, enabled or not,
                        // are updated; validated columns with no matching accumulator are ignored.
                        AccumulatorBag userAccumulator = userBase.Accumulators.Find(a => a.Type.ID == kvp.Value.ID);
                        if(userAccumulator != null)
                        {
                            ImportAccumulator importAccumulator;
                            if(importUser.Accumulators.TryGetValue(kvp.Key, out importAccumulator))
                            {
                                // A column present without a usable value and time stamp rejects
                                // the row through the surrounding catch.
                                if(!importAccumulator.Valid)
                                {
                                    string message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server[
                                        "Accumulator needs to have a value and time stamp"];
                                    throw new UserImportException(message);
                                }
                                else
                                {
                                    // The value is converted with the accumulator type's own
                                    // measure key, and the time is moved from the session time
                                    // zone to UTC and stamped with DateTimeKind.Utc.
                                    userAccumulator.CurrentValue = m_session.Locale.Measurement.InverseConvert(userAccumulator.Type.MeasureKey, importAccumulator.Value).Value;
                                    userAccumulator.CurrentValueTime = new DateTime(m_session.Locale.TimeZone.ToUniversalTime(importAccumulator.DateTime).Ticks, DateTimeKind.Utc);
                                    userAccumulator.Enabled = true;
                                    // The distance factor is only set when the CSV supplied one;
                                    // otherwise any factor already in Settings stays.
                                    if (importAccumulator.Factor != null)
                                    {
                                        userAccumulator.Settings["DistanceFactor"] = importAccumulator.Factor;
                                    }
                                }
                            }
                        }
                    }

                    foreach (var kvp in importUser.CustomFields)
                    {
                        // Writes the row's value into the template item's DefaultValue; the item
                        // objects are shared with userBase.CustomFieldsValues, so this is what
                        // gets saved.
                        CustomFieldTemplateItemBag customField = userBase.CustomFieldsValues.Find(item => item.Label == kvp.Key);
                        if (customField.Type == "Checkbox")
                        {
                            // Checkbox input such as "1" or "TRUE" is normalized to "yes" or "no";
                            // anything else throws and rejects the row.
                            customField.DefaultValue = m_toCheckboxValue(kvp.Value);
                        }
                        else if(customField.Type == "List")
                        {
                            // List input must be one of the option keys parsed before the loop;
                            // the stored value is the paired entry, not the CSV text.
                            if (customFieldsSelection[kvp.Key].ContainsKey(kvp.Value))
                            {
                                customField.DefaultValue = customFieldsSelection[kvp.Key][kvp.Value];
                            }
                            else
                            {
                                string message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Custom field {0} does not have a {1} item."];
                                throw new UserImportException(string.Format(message, kvp.Key, kvp.Value));
                            }
                        }
                        else
                        {
                            customField.DefaultValue = kvp.Value;
                        }
                    }

                    // Only IMEI and phone number come from the CSV; the other device settings were
                    // filled from the template by m_createDevice.
                    int numberOfDevices = 3;
                    for (int k = 0; k < numberOfDevices; k++)
                    {
                        ImportUserDevice importUserDevice = (ImportUserDevice)importUser.GetType().GetProperty("Device" + (k + 1))
                                                                          .GetValue(importUser, null);
                        // Both objects expose Device1 to Device3, so the same k addresses matching
                        // slots on the row and on the base user.
                        UserDeviceBag userDevice = (UserDeviceBag)userBase.GetType().GetProperty("Device" + (k + 1))
                                                                          .GetValue(userBase, null);

                        userDevice.IMEI = importUserDevice.IMEI;
                        userDevice.PhoneNumber = importUserDevice.PhoneNumber;
                    }
                    // SaveUser
                    UserFacade.m_SaveUser(m_session.ApplicationID, userBase, m_session);

                    // Reached only when the save did not throw.
                    usersImported++;
                }
                catch (Exception ex)
                {
                    // Message text is built from the localized format, filled with the username
                    // and the exception message, and both stored and logged.
                    string message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["{0} was not added: {1}"];
                    message = string.Format(message, importUser.Username, ex.Message);
                    rejected.Add(message);
                    m_nlog.ErrorException(message, ex);
                }
            }

            // Returned once every row has been tried; Message is "OK" even when some rows were
            // rejected, so Rejected must be checked as well.
            var response = new UserImport.JsonResponse();
            string resultFormat = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["{0} of {1} users imported"];
            response.Message = "OK";
            response.Detail = string.Format(resultFormat, usersImported, importUsers.Count);
            response.Rejected = rejected.ToArray();
            return response;
        }
        
        /// <summary>
        /// Converts boolean user input to WelmeRel's inner boolean string value notation, i.e. 'yes' / 'no'
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="UserImportException">When user input value cannot be converted</exception>
        string m_toCheckboxValue(string value)
        {
            // Comparison is against lowercased input, so "Yes", "TRUE" and "1" all count as true.
            List<string> trueValues = new List<string> { "true", "1", "yes" };
            List<string> falseValues = new List<string> { "false", "0", "no" };
            value = value.ToLowerInvariant();
            if (trueValues.Contains(value))
            {
                return "yes";
            }
            else if (falseValues.Contains(value))
            {
                return "no";
            }
            else
            {
                // The message shows the lowercased value, not the original input.
                string message = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot convert {0} to boolean."];
                throw new UserImportException(string.Format(message, value));
            }
        }
        
        /// <summary>
        /// Creates UserBag based a UserTemplate
        /// </summary>
        /// <param name="dtnTib">Tuple of (DefaultValue, Visible) of a template item</param>
        /// <param name="iAppID">User template application id</param>
        /// <param name="iTemplateID">User template id</param>
        /// <returns></returns>
        private UserBag m_createBaseUser(Dictionary<string, UserTemplateItemBag> dtnTib, int iAppID, int iTemplateID)
        {
            // One TemplateManager serves every lookup below, and tbParent.ID scopes each GUID
            // lookup to this application's template tree.
            Privitix.Templating.TemplateManager tm = new Privitix.Templating.TemplateManager();
            TemplateBag tbParent = tm.GetTemplateByObject(iAppID, typeof(WelmeRel.VehicleTracker.VehicleTrackerApplication).FullName);

            if (tbParent == null)
            {
                // Thrown before any user is built, and outside Process's per-row try, so the whole
                // import stops.
                throw new NotFoundException(string.Format("User template for application ID {0} was not found", iAppID));
            }
            // Starts from an empty bag for the application; every field not found in the template
            // keeps its empty default.
            var ua = UserBag.CreateEmpty(iAppID);
            ua.UserTemplateID = iTemplateID;

            // Devices
            for (int iDeviceIndex = 0; iDeviceIndex < 3; iDeviceIndex++)
            {
                UserDeviceBag d = m_createDevice(iDeviceIndex + 1, dtnTib);
                // Devices are assigned by reflection on the property names Device1 to Device3,
                // matching the template keys device1 to device3.
                ua.GetType().GetProperty("Device" + (iDeviceIndex + 1)).SetValue(ua, d, null);
            }

            UserTemplateItemBag itemBag;

            // Tags
            if (dtnTib.TryGetValue("tags", out itemBag) && itemBag.DefaultValue != null)
            {
                // Template stores tags as GUID strings; each is resolved to the template's
                // ObjectID, and 0 stands for a GUID with no template. new Guid throws on a string
                // that is not a GUID.
                List<string> tags = new List<string>((string[])itemBag.DefaultValue);
                List<string> decodedTags = tags.ConvertAll(
                    delegate(string s)
                    {
                        Guid tgid = new Guid(s);
                        TemplateBag tg = tm.GetTemplateByGuid(tgid, tbParent.ID);
                        return (tg != null ? tg.ObjectID : 0).ToString();
                    }
                );
                // Drops the unresolved entries, so a tag whose GUID matches no template is
                // silently left off.
                decodedTags.RemoveAll(s => s == 0.ToString());

                ua.Tags.AddRange(decodedTags);
            }

            // Roles
            if (dtnTib.TryGetValue("roles", out itemBag) && itemBag.DefaultValue != null)
            {
                // Resolved the same way as tags; these role IDs are what Process later checks
                // privileges against.
                List<string> roles = new List<string>((string[])itemBag.DefaultValue);
                List<string> decodedRoles = roles.ConvertAll(
                    delegate(string s)
                    {
                        Guid rlid = new Guid(s);
                        TemplateBag rl = tm.GetTemplateByGuid(rlid, tbParent.ID);
                        return (rl != null ? rl.ObjectID : 0).ToString();
                    }
                );
                decodedRoles.RemoveAll(s => s == 0.ToString());

                ua.Roles.AddRange(decodedRoles);
            }

            // Accumulators
            if (dtnTib.TryGetValue("accumulators", out itemBag) && itemBag.DefaultValue != null)
            {
                List<string> accumulators = new List<string>((string[])itemBag.DefaultValue);

                // Unlike tags and roles, accumulator IDs are kept as ints because they feed
                // AccumulatorType.LoadByID.
                List<int> decodedAccumulators = accumulators.ConvertAll(
                    delegate(string s)
                    {
                        Guid accId = new Guid(s);
                        TemplateBag acc = tm.GetTemplateByGuid(accId, tbParent.ID);
                        return acc != null ? acc.ObjectID : 0;
                    }
                );

                decodedAccumulators.RemoveAll(s => s == 0);

                foreach (var id in decodedAccumulators)
                {
                    AccumulatorType accType = new AccumulatorType();
                    accType.LoadByID(id);
                    // IDs whose load leaves the type new are skipped; known types only enable the
                    // accumulator the empty bag already has for that type.
                    if (!accType.IsNew)
                    {
                        foreach (var item in ua.Accumulators)
                        {
                            if (item.Type.ID == accType.ID)
                            {
                                // For the Odometer type, the template's
                                // "odometer.useDeviceOdometer" value is copied into the
                                // accumulator settings when that item exists.
                                if (accType.Name == "Odometer" &&
                                    dtnTib.TryGetValue("odometer.useDeviceOdometer", out itemBag))
                                {
                                    item.Settings.Add("UseDeviceOdometer", itemBag.DefaultValue);
                                }

                                item.Enabled = true;
                                // Stops at the first accumulator with this type ID.
                                break;
                            }
                        }
                    }
                }
            }

            // Marker Color
            if (dtnTib.TryGetValue("markerColor", out itemBag) && itemBag.DefaultValue != null)
            {
                ua.MarkerColor = itemBag.DefaultValue.ToString();
            }

            // Marker Icon ID
            if (dtnTib.TryGetValue("markerIconID", out itemBag) && itemBag.DefaultValue != null)
            {
                ua.MarkerIconID = Convert.ToInt32(itemBag.DefaultValue);
            }

            // Expected Fuel Consumption
            if (dtnTib.TryGetValue("expectedFuelConsumption", out itemBag) && itemBag.DefaultValue != null)
            {
                ua.Details.ExpectedFuelConsumption = Convert.ToDouble(itemBag.DefaultValue);
            }

            // The customFieldTemplateID item only acts as a switch here; the custom field template
            // itself is found through the facade from the user type field.
            if (dtnTib.TryGetValue("customFieldTemplateID", out itemBag) && itemBag.DefaultValue != null)
            {
                CustomFieldTemplateBag cfTemplate = UserFacade.m_CustomFieldInTemplate(m_lstUserTemplateBag, tm, tbParent, iAppID);

                if (cfTemplate != null && cfTemplate.CustomFieldTemplateItems != null)
                {
                    // Only visible, non-null items are kept, and the template's own item list is
                    // replaced by the filtered one before it is added to the bag.
                    cfTemplate.CustomFieldTemplateItems = cfTemplate.CustomFieldTemplateItems.FindAll(item => item != null && item.Visible);
                    ua.CustomFieldsValues.AddRange(cfTemplate.CustomFieldTemplateItems);
                }
            }

            return ua;
        }

        /// <summary>
        /// Creates User.Device based on UserTemplate
        /// </summary>
        /// <param name="iDeviceNumber">Device number (1 to 3)</param>
        /// <param name="dtnTib">Tuple of (DefaultValue, Visible) of template item</param>
        /// <returns></returns>
        private UserDeviceBag m_createDevice(int iDeviceNumber, Dictionary<string, UserTemplateItemBag> dtnTib)
        {
            // Fields are set below only when the slot is visible in the template; a hidden slot
            // returns the empty device as is.
            UserDeviceBag ud = UserDeviceBag.Empty;

            UserTemplateItemBag itemBag;
            // Each key follows "device" + number + "." + setting, so device 2's APN is read from
            // "device2.deviceAPN".
            if (dtnTib.TryGetValue("device" + iDeviceNumber + ".visible", out itemBag) && itemBag.Visible)
            {
                // Each setting needs its own item to be visible and non-null as well; the numeric
                // settings are converted with Convert.ToInt32 and the rest with ToString.
                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceDefinitionID", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.DefinitionID = Convert.ToInt32(itemBag.DefaultValue);

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceMapperID", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.MapperID = Convert.ToInt32(itemBag.DefaultValue);

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceName", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.Name = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceStaticIP", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.StaticIP = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".devicePassword", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.DevicePassword = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceOperatorCountry", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.OperatorCountry = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceMobileNetworkID", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.MobileNetworkID = Convert.ToInt32(itemBag.DefaultValue);

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceAPN", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.APN = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceGprsUsername", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.GprsUsername = itemBag.DefaultValue.ToString();

                }

                if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceGprsPassword", out itemBag) &&
                    itemBag.Visible && itemBag.DefaultValue != null)
                {
                    ud.GprsPassword = itemBag.DefaultValue.ToString();

                }
            }
            return ud;
        }
    }
}
