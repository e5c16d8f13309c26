/*
 * Builds the parts of a user import from a template: it holds an input stream, a user template bag
 * and a session, turns a template's item map into an unsaved UserBag, and checks imported devices.
 * m_createBaseUser resolves the parent template of the vehicle-tracker application through a
 * TemplateManager. It then maps tag, role and accumulator GUIDs to object IDs against that
 * template and fills the three device slots through m_createDevice. The check and conversion
 * helpers throw UserImportException with localized messages. The UserFacade property creates an
 * RpcUserFacade for the current session on first use and keeps it for this manager.
 */
using Privitix.Json.Rpc;
using System;
using System.IO;
using Privitix.Directory;
using WelmeRel.Import;
using NLog;
using System.Collections.Generic;
using Privitix.Templating;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.CustomFields;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.VehicleTracker;
using WelmeRel.Online.Services.Directory.Rpc;
using WelmeRel.Online.Accumulator;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Services.Directory
{ 
	public partial class UserImportManager
	{
		private readonly Stream m_stream;
		private readonly Session m_session;
		/// <summary>
		/// Template whose Items map is checked by m_ValidateImportedDevice and which is handed to
		/// the custom-field lookup in m_createBaseUser.
		/// </summary>
		private readonly UserTemplateBag m_lstUserTemplateBag;

        private NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Stores the arguments as given, with no checks; a null template bag fails in
		/// m_ValidateImportedDevice as soon as a device with an IMEI is checked.
		/// </summary>
		public UserImportManager(Stream inputStream, UserTemplateBag lstUserTemplateBag, Session session)
		{
			m_stream = inputStream;
			m_session = session;
			m_lstUserTemplateBag = lstUserTemplateBag;
		}

		public WelmeRel.Online.Services.Directory.Rpc.UserImportService.JsonResponse Process()
		{
			return Process(false);
		}

		/// <summary>
		/// Returns the result of Util.ToCheckboxValue, so callers never get a null or empty value
		/// back; when that result is empty, UserImportException is thrown with the original text
		/// inserted into a localized message.
		/// </summary>
		private string m_toCheckboxValue(string value)
		{
			string sValue = Util.ToCheckboxValue(value);

			if (string.IsNullOrEmpty(sValue))
			{
				// Picks the message language from the thread's current session, not from
				// m_session.
				string sMsgFormat = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot convert {0} to boolean."];
				throw new UserImportException(string.Format(sMsgFormat, value));
			}
			return sValue;
		}

		/// <summary>
		/// Only a device with an IMEI is checked: the template must then carry a non-empty default
		/// for device1.deviceDefinitionID, or the import stops with the localized
		/// USER_IMPORT_NO_DEVICE message. A device without an IMEI passes unchecked.
		/// </summary>
		private void m_ValidateImportedDevice(ImportUserDevice device)
		{
			if (device.IMEI != null)
			{
				UserTemplateItemBag deviceDefinitionIDTemplateItem;
				if (!m_lstUserTemplateBag.Items.TryGetValue("device1.deviceDefinitionID", out deviceDefinitionIDTemplateItem)
					|| string.IsNullOrEmpty((string) deviceDefinitionIDTemplateItem.DefaultValue))
				{
					string sMsg = m_session.Locale.Lang["VehicleTracker"].Server["USER_IMPORT_NO_DEVICE"];
					throw new UserImportException(sMsg);
				}
			}
		}

		/// <summary>
		/// Builds an unsaved user for iAppID from the template items in dtnTib. It throws
		/// NotFoundException if the application has no parent template. Otherwise it starts from an
		/// empty UserBag and fills each optional section only when its key exists and its default
		/// is non-null. GUIDs with no matching template map to 0 and are then dropped, so they are
		/// skipped rather than raising an error.
		/// </summary>
		private UserBag m_createBaseUser(Dictionary<string, UserTemplateItemBag> dtnTib, int iAppID, int iTemplateID)
		{
			TemplateManager tm = new TemplateManager();
			Privitix.Templating.TemplateBag tbParent = tm.GetTemplateByObject(iAppID, typeof(VehicleTrackerApplication).FullName);
			if (tbParent == null)
			{
				throw new NotFoundException(string.Format("User template for application ID {0} was not found", iAppID));
			}

			UserBag uBag = UserBag.CreateEmpty(iAppID);
			uBag.UserTemplateID = iTemplateID;

            // set datetime for accumulators
		    foreach(AccumulatorBag aBag in uBag.Accumulators)
		    {
                // Every accumulator the empty user starts with gets the same fixed UTC instant for
                // both its current value time and its latest entry time.
                aBag.CurrentValueTime = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                aBag.LatestEntryTime = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc);		        
		    }

			// devices
			uBag.Device1 = m_createDevice(1, dtnTib);
			uBag.Device2 = m_createDevice(2, dtnTib);
			uBag.Device3 = m_createDevice(3, dtnTib);

			UserTemplateItemBag titem;

			// tags
			if (dtnTib.TryGetValue("tags", out titem) && titem.DefaultValue != null)
			{
				// DefaultValue must be a string[] of GUID text; the cast fails on any other type,
				// and new Guid throws FormatException on malformed text, aborting the build.
				List<string> t1 = new List<string>((string[])titem.DefaultValue);
				List<string> t2 = t1.ConvertAll(delegate(string s)
					{
						Guid gTuid = new Guid(s);
						Privitix.Templating.TemplateBag t = tm.GetTemplateByGuid(gTuid, tbParent.ID);
						// An unresolved GUID becomes "0", which the next line removes; e.g. {g1,
						// g2} where only g1 resolves to object 17 ends as {"17"}.
						return (t != null ? t.ObjectID : 0).ToString();
					});
				t2.RemoveAll(s => s == 0.ToString()); // remove 0s	
				uBag.Tags.AddRange(t2);
			}

			// roles
			if (dtnTib.TryGetValue("roles", out titem) && titem.DefaultValue != null)
			{
				// Roles use the same GUID-to-object-ID mapping as tags and are also stored as
				// strings.
				List<string> r1 = new List<string>((string[])titem.DefaultValue);
				List<string> r2 = r1.ConvertAll<string>(delegate(string s)
				{
					Guid guidRoleuid = new Guid(s);
					Privitix.Templating.TemplateBag t = tm.GetTemplateByGuid(guidRoleuid, tbParent.ID);
					return (t != null ? t.ObjectID : 0).ToString();
				});
				r2.RemoveAll(s => s == 0.ToString()); // remove 0s

				uBag.Roles.AddRange(r2);
			}

			// accum types
			if (dtnTib.TryGetValue("accumulators", out titem) && titem.DefaultValue != null)
			{
				List<string> l1 = new List<string>((string[])titem.DefaultValue);
				// Accumulator GUIDs map to integer type IDs rather than strings, so the 0 sentinel
				// is removed by numeric comparison.
				List<int> l2 = l1.ConvertAll<int>(delegate(string s)
				{
					Guid gAccTuid = new Guid(s);
					Privitix.Templating.TemplateBag t = tm.GetTemplateByGuid(gAccTuid, tbParent.ID);
					return t != null ? t.ObjectID : 0;
				});
				l2.RemoveAll(s => s == 0); // remove 0s

				// Each resolved ID is loaded as an AccumulatorType, and IDs that load nothing
				// (IsNew) are skipped. A type only enables an accumulator that the empty user
				// already has with the same type ID; a type with no such accumulator is ignored,
				// not added.
				foreach (int i in l2)
				{
					AccumulatorType accType = new AccumulatorType();
					accType.LoadByID(i);
					if (!accType.IsNew)
					{
						foreach (AccumulatorBag ab in uBag.Accumulators)
						{
							if (ab.Type.ID == accType.ID)
							{
								// Only the accumulator whose type is named Odometer copies
								// odometer.useDeviceOdometer into its settings, and it does so
								// even when that default is null.
								if (accType.Name == @"Odometer" && dtnTib.TryGetValue(@"odometer.useDeviceOdometer", out titem))
								{
									ab.Settings.Add("UseDeviceOdometer", titem.DefaultValue);
								}
								ab.Enabled = true;
								// Stops at the first match, so at most one accumulator per type ID
								// is enabled.
								break;
							}
						}
					}
				}
			}

			// marker
			if (dtnTib.TryGetValue("markerColor", out titem) && titem.DefaultValue != null)
			{
				uBag.MarkerColor = titem.DefaultValue.ToString();
			}

			// marker icon
			if (dtnTib.TryGetValue("markerIconID", out titem) && titem.DefaultValue != null)
			{
				uBag.MarkerIconID = Convert.ToInt32(titem.DefaultValue);
			}

			// expected consumption
			if (dtnTib.TryGetValue("expectedFuelConsumption", out titem) && titem.DefaultValue != null)
			{
				uBag.Details.ExpectedFuelConsumption = Convert.ToDouble(titem.DefaultValue);			
			}

			// custom fields
			if (dtnTib.TryGetValue("customFieldTemplateID", out titem) && titem.DefaultValue != null)
			{
				// From VT CF template
				CustomFieldTemplateBag cfBag = UserFacade.m_CustomFieldInTemplate(m_lstUserTemplateBag, tm, tbParent, iAppID);
				// The customFieldTemplateID default only acts as a switch here; the custom-field
				// template is resolved from m_lstUserTemplateBag through UserFacade, not from that
				// value. Null and hidden items are dropped, and the filtered list is also written
				// back into cfBag.
				if (cfBag != null && cfBag.CustomFieldTemplateItems != null)
				{
					cfBag.CustomFieldTemplateItems = cfBag.CustomFieldTemplateItems.FindAll(item => item != null && item.Visible);
					uBag.CustomFieldsValues.AddRange(cfBag.CustomFieldTemplateItems);
				}
			}

			return uBag;
		}


		/// <summary>
		/// Reads keys of the form device{n}.field, e.g. device2.deviceName for slot 2. The slot's
		/// .visible item gates every field. Each field also needs its own item to be visible with a
		/// non-null default; otherwise that field keeps its UserDeviceBag.Empty value.
		/// </summary>
		private UserDeviceBag m_createDevice(int iDeviceNumber, Dictionary<string, UserTemplateItemBag> dtnTib)
		{
			UserTemplateItemBag titem;
			var uBagDevice = UserDeviceBag.Empty;

			if (dtnTib.TryGetValue("device" + iDeviceNumber + ".visible", out titem) && titem.Visible)
			{
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceDefinitionID", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					// ID fields go through Convert.ToInt32 and throw on non-numeric defaults,
					// while text fields use ToString.
					uBagDevice.DefinitionID = Convert.ToInt32(titem.DefaultValue);
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceMapperID", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.MapperID = Convert.ToInt32(titem.DefaultValue);
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceName", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.Name = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceStaticIP", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.StaticIP = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".devicePassword", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.DevicePassword = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceOperatorCountry", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.OperatorCountry = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceMobileNetworkID", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.MobileNetworkID = Convert.ToInt32(titem.DefaultValue);
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceAPN", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.APN = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceGprsUsername", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.GprsUsername = titem.DefaultValue.ToString();
				}
				if (dtnTib.TryGetValue("device" + iDeviceNumber + ".deviceGprsPassword", out titem) && titem.Visible && titem.DefaultValue != null)
				{
					uBagDevice.GprsPassword = titem.DefaultValue.ToString();
				}
			}

			return uBagDevice;
		}
 
		private UserFacade m_userFacade = null;
		protected virtual UserFacade UserFacade
		{
			get
			{
				// Created on first access with the current session's ID and then reused; because
				// the property is virtual, a derived class can supply another facade.
				return m_userFacade ?? (m_userFacade = new RpcUserFacade(Session.CurrentSession.ID));
			}
		}
	}
}
