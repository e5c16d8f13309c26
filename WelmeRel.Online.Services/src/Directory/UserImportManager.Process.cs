using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.DAO;
using WelmeRel.CustomFields;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.VehicleTracker;
using WelmeRel.Online.Services.Directory.Rpc;

namespace WelmeRel.Online.Services.Directory
{
	public partial class UserImportManager
	{
		/// <summary>
		/// Imports the rows of the CSV file as users of the user type given at construction. A
		/// row is rejected (with the reason) when it cannot be saved, e.g. because its username is
		/// taken; with bUpdateUserData a row whose username belongs to a user of this application
		/// updates that user with the values the row gives instead.
		/// </summary>
		public UserImportService.JsonResponse Process(bool bUpdateUserData)
		{
			List<ImportUser> importUsers;
			int iUsersImported = 0;
			List<string> lstRejected = new List<string>();

			// A file that cannot be parsed imports nothing and is answered with the reason.
			try
			{
				importUsers = new CsvUserParser(m_stream).Parse();
			}
			catch (Exception ex)
			{
				string strInnerMessage = ex.InnerException != null ? " (" + ex.InnerException.Message + ")" : "";
				var errorResponse = new UserImportService.JsonResponse();
				errorResponse.ErrorMessage = "Error: " + ex.Message + strInnerMessage;
				m_nlog.Error("Invalid CSV file during users import: " + ex.Message + strInnerMessage);
				return errorResponse;
			}

			// The columns of the first row stand for every row.
			ImportUser validationUser = importUsers.Count > 0 ? importUsers[0] : null;
			if (validationUser != null)
			{
				m_ValidateImportedDevice(validationUser.Device1);
				m_ValidateImportedDevice(validationUser.Device2);
				m_ValidateImportedDevice(validationUser.Device3);
			}

			UserBag userBase = m_createBaseUser(m_lstUserTemplateBag.Items, m_session.ApplicationID, m_lstUserTemplateBag.ID);

			m_session.AssertApplicationPrivileges("_EditUsers");
			foreach (string strRoleID in userBase.Roles)
			{
				m_session.AssertApplicationPrivilege("_EditUsers", Convert.ToInt32(strRoleID));
			}

			double? dblDefaultFuelConsumption = userBase.Details.ExpectedFuelConsumption;
			string strDefaultMarkerColor = userBase.MarkerColor;
			string strDefaultDescription = userBase.Details.Description;

			// The items of a List field are stored in its default value as <text><value> pairs.
			Dictionary<string, Dictionary<string, string>> dctListSelections = new Dictionary<string, Dictionary<string, string>>();
			foreach (CustomFieldTemplateItemBag item in userBase.CustomFieldsValues)
			{
				if (item.Type == "List")
				{
					Dictionary<string, string> dctItems = new Dictionary<string, string>();
					string[] arrRows = item.DefaultValue.Split("\\<(.*?)\\>".ToCharArray());
					for (int i = 1; i < arrRows.Length - 1; i += 2)
						dctItems.Add(arrRows[i - 1], arrRows[i]);
					dctListSelections.Add(item.Label, dctItems);
				}
			}

			// Accumulator columns name accumulator types of this application or global ones (case
			// sensitive); custom field columns name fields of the user type.
			Dictionary<string, AccumulatorType> dctImportAccumulators = new Dictionary<string, AccumulatorType>();
			if (validationUser != null)
			{
				foreach (var kvp in validationUser.Accumulators)
				{
					List<AccumulatorType> types = new List<AccumulatorType>(new AccumulatorTypeReader().GetByName(kvp.Key));
					AccumulatorType type = types.Find(p => (p.ApplicationID == 0 || p.ApplicationID == m_session.ApplicationID) && p.Name.Equals(kvp.Key));
					if (type == null)
					{
						throw new NotFoundException(string.Format(m_session.Locale.Lang["VehicleTracker"].Server[
							"Accumulator type {0} not found. Accumulator Type names are case sensitive."], kvp.Key));
					}
					dctImportAccumulators.Add(kvp.Key, type);
				}

				foreach (var kvp in validationUser.CustomFields)
				{
					if (userBase.CustomFieldsValues.Find(item => item.Label == kvp.Key) == null)
					{
						string strMessage = m_session.Locale.Lang["VehicleTracker"].Server["Custom field {0} was not found in {1} User Type."];
						throw new UserImportException(string.Format(strMessage, kvp.Key, m_lstUserTemplateBag.Name));
					}
				}
			}

			VehicleTrackerApplication application = (VehicleTrackerApplication)m_session.Application;
			GateUserManager manager = new GateUserManager();

			foreach (ImportUser importUser in importUsers)
			{
				try
				{
					UserBag user = null;
					if (bUpdateUserData)
					{
						GateUser existingUser = new GateUser();
						try
						{
							existingUser.LoadByUsername(importUser.Username);
						}
						catch (UserNotFoundException)
						{
							existingUser = null;
						}
						if (existingUser != null)
						{
							// LoadUser refuses a user of another application or out of the session's reach.
							user = UserFacade.LoadUser(m_session.ApplicationID, existingUser.ID);
						}
					}

					if (user == null)
					{
						user = userBase;
						user.Details.Username = importUser.Username;
						user.Details.Name = importUser.Name;
						user.Details.Surname = importUser.Surname;
						user.Details.Password = importUser.Password;
						user.Details.PhoneNumber = importUser.PhoneNumber;
						user.Details.Email = importUser.Email;
						user.DriverInfo.DriverID = importUser.DriverInfo.DriverID;
						user.Details.Description = string.IsNullOrEmpty(importUser.Description) ? strDefaultDescription : importUser.Description;
						user.MarkerColor = string.IsNullOrEmpty(importUser.MarkerColor) ? strDefaultMarkerColor : importUser.MarkerColor;
						user.Details.ExpectedFuelConsumption = importUser.ExpectedFuelConsumption.HasValue
							? (double?)m_session.Locale.Measurement.InverseConvert("REPORT_FUEL_CONSUMPTION", importUser.ExpectedFuelConsumption.Value).Value
							: dblDefaultFuelConsumption;
						m_SetImportedDevice(user.Device1, importUser.Device1, true);
						m_SetImportedDevice(user.Device2, importUser.Device2, true);
						m_SetImportedDevice(user.Device3, importUser.Device3, true);
					}
					else
					{
						// An update takes the values the row gives and keeps the others.
						if (!string.IsNullOrEmpty(importUser.Name))
							user.Details.Name = importUser.Name;
						if (!string.IsNullOrEmpty(importUser.Surname))
							user.Details.Surname = importUser.Surname;
						user.Details.Password = importUser.Password;
						if (!string.IsNullOrEmpty(importUser.PhoneNumber))
							user.Details.PhoneNumber = importUser.PhoneNumber;
						if (!string.IsNullOrEmpty(importUser.Email))
							user.Details.Email = importUser.Email;
						if (!string.IsNullOrEmpty(importUser.DriverInfo.DriverID))
							user.DriverInfo.DriverID = importUser.DriverInfo.DriverID;
						if (!string.IsNullOrEmpty(importUser.Description))
							user.Details.Description = importUser.Description;
						if (!string.IsNullOrEmpty(importUser.MarkerColor))
							user.MarkerColor = importUser.MarkerColor;
						if (importUser.ExpectedFuelConsumption.HasValue)
							user.Details.ExpectedFuelConsumption = m_session.Locale.Measurement.InverseConvert("REPORT_FUEL_CONSUMPTION", importUser.ExpectedFuelConsumption.Value).Value;
						m_SetImportedDevice(user.Device1, importUser.Device1, false);
						m_SetImportedDevice(user.Device2, importUser.Device2, false);
						m_SetImportedDevice(user.Device3, importUser.Device3, false);
					}

					foreach (var kvp in dctImportAccumulators)
					{
						// Only accumulators the user has (for a new user: that its type enables) are filled.
						AccumulatorBag userAccumulator = user.Accumulators.Find(a => a.Type.ID == kvp.Value.ID);
						ImportAccumulator importAccumulator;
						if (userAccumulator != null && importUser.Accumulators.TryGetValue(kvp.Key, out importAccumulator))
						{
							if (!importAccumulator.Valid)
							{
								throw new UserImportException(m_session.Locale.Lang["VehicleTracker"].Server["Accumulator needs to have a value and time stamp"]);
							}
							userAccumulator.CurrentValue = m_session.Locale.Measurement.InverseConvert(userAccumulator.Type.MeasureKey, importAccumulator.Value).Value;
							// The file's time is in the session's time zone.
							userAccumulator.CurrentValueTime = new DateTime(m_session.Locale.TimeZone.ToUniversalTime(importAccumulator.DateTime).Ticks, DateTimeKind.Utc);
							userAccumulator.Enabled = true;
							if (importAccumulator.Factor != null)
							{
								userAccumulator.Settings["DistanceFactor"] = importAccumulator.Factor;
							}
						}
					}

					foreach (var kvp in importUser.CustomFields)
					{
						CustomFieldTemplateItemBag customField = user.CustomFieldsValues.Find(item => item.Label == kvp.Key);
						if (customField == null)
						{
							string strMessage = m_session.Locale.Lang["VehicleTracker"].Server["Custom field {0} was not found in {1} User Type."];
							throw new UserImportException(string.Format(strMessage, kvp.Key, m_lstUserTemplateBag.Name));
						}
						if (customField.Type == "Checkbox")
						{
							customField.DefaultValue = m_toCheckboxValue(kvp.Value);
						}
						else if (customField.Type == "List")
						{
							Dictionary<string, string> dctItems;
							if (dctListSelections.TryGetValue(kvp.Key, out dctItems) && dctItems.ContainsKey(kvp.Value))
							{
								customField.DefaultValue = dctItems[kvp.Value];
							}
							else
							{
								string strMessage = m_session.Locale.Lang["VehicleTracker"].Server["Custom field {0} does not have a {1} item."];
								throw new UserImportException(string.Format(strMessage, kvp.Key, kvp.Value));
							}
						}
						else
						{
							customField.DefaultValue = kvp.Value;
						}
					}

					manager.SaveUser(application, user, null, application.AddUser);
					iUsersImported++;
				}
				catch (Exception ex)
				{
					string strMessage = string.Format(m_session.Locale.Lang["VehicleTracker"].Server["{0} was not added: {1}"], importUser.Username, ex.Message);
					lstRejected.Add(strMessage);
					m_nlog.ErrorException(strMessage, ex);
				}
			}

			Privitix.Directory.AuthenticationManager.Clear();

			var response = new UserImportService.JsonResponse();
			response.Message = "OK";
			response.Detail = string.Format(m_session.Locale.Lang["VehicleTracker"].Server["{0} of {1} users imported"], iUsersImported, importUsers.Count);
			response.Rejected = lstRejected.ToArray();
			return response;
		}

		/// <summary>
		/// Copies the IMEI and phone number of a row's device into the user's device slot; an
		/// update (bAll false) leaves the slot as it is where the row gives no value.
		/// </summary>
		private static void m_SetImportedDevice(UserDeviceBag userDevice, ImportUserDevice importUserDevice, bool bAll)
		{
			if (bAll || !string.IsNullOrEmpty(importUserDevice.IMEI))
				userDevice.IMEI = importUserDevice.IMEI;
			if (bAll || !string.IsNullOrEmpty(importUserDevice.PhoneNumber))
				userDevice.PhoneNumber = importUserDevice.PhoneNumber;
		}
	}
}
