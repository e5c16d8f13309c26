/*
 * Builds one search entry per user across all applications and writes tables as delimited text.
 * GetUserSearchBag walks every application and then each of its users. It merges a user found in
 * several applications into one entry keyed by user ID, collecting the applications and keeping
 * the licence flag true once any application sets it. ExportUserSearch escapes each cell with
 * escapeString and joins the cells with Separator, which is read from the session culture once and
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Directory;
using Privitix.Directory.Security;
using WelmeRel.Online.Directory;
using System.Globalization;
using System.Text;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Directory.ViewBags;

namespace WelmeRel.Online.Services.Directory
{ 
	public class UserSearchManager
	{
		public IEnumerable<UserSearchBag> GetUserSearchBag()
		{
			ApplicationReader appReader = new ApplicationReader();
			List<ApplicationBag> lstAppBag = new List<ApplicationBag>(appReader.GetAll(0, -1));
			Dictionary<int, UserSearchBag> dtnUserSBag = new Dictionary<int, UserSearchBag>();

			UserDataStore userDataStore = UserDataStore.GetInstance();

			foreach (ApplicationBag appBag in lstAppBag)
			{
				IEnumerable<UserDataBag> users = userDataStore.GetByApplication(appBag.ID);

				foreach (UserDataBag user in users)
				{
					// check if consumes license or not
					bool bConsumesLicense = false;
					// A user consumes a licence in this application if any role tag other than
					// _Master holds the _DeviceLogin privilege; e.g. tags {_Master with
					// _DeviceLogin, Driver without it} give false.
					RoleTag[]	rts = RoleTagStore.GetInstance().Get((int) user.ID, appBag.ID);

					foreach (RoleTag rTag in rts)
					{
						if (rTag.Name != "_Master" && rTag.ContainsPrivilegeName("_DeviceLogin"))
						{
							bConsumesLicense = true;
						}
					}

					// The first time a user is seen, the entry is built from this application's
					// data; later sightings in other applications only append the application and
					// update the licence flag.
					if (!dtnUserSBag.ContainsKey((int)user.ID))
					{
                        // search engine does not have device "register" date
						DateTime latestModified;
						// Users without dynamic data get DateTime.MinValue as their
						// latest-modified time; all others get their device activity time.
						if (!user.ContainsDynamicData)
						{
							latestModified = DateTime.MinValue;
						}
						else
						{
							latestModified = user.DeviceActivity;
						}
					    var lstApp = new List<ApplicationBag>{appBag};
                        
                        var deviceNames = new List<string>();
                        var deviceAttachedDate = new List<string>();
                        var deviceIMEI = new List<string>();

					    if(user.Devices != null)
					    {
					        foreach (WelmeRel.Online.Directory.DeviceBag deviceBag in user.Devices)
					        {
					            deviceNames.Add(deviceBag.Name);                                
                                // A missing IMEI is shown as N/A, so the IMEI text keeps one item
                                // per device. Empty MSISDN values are left out, so the third
                                // joined list can have fewer items than the device names.
                                deviceIMEI.Add(deviceBag.IMEI != null ? deviceBag.IMEI : @"N/A");
					            
                                if (!String.IsNullOrEmpty(deviceBag.MSISDN.Raw))
                                {
                                    deviceAttachedDate.Add(deviceBag.MSISDN.Raw);
                                }
					        }
					    }

					    // UserAccount is not used in Get, Create a List<>
						UserSearchBag userSearchBag = new UserSearchBag((int)user.ID, user.Username, user.Name, user.Description,
																			user.Email,
																			user.PhoneNumber, user.DriverID,
																			lstApp,
                                                                            user.OriginalApplicationID, false,
																			bConsumesLicense, latestModified,
                                                                            String.Join(@", ", deviceNames.ToArray()),
                                                                            String.Join(@", ", deviceIMEI.ToArray()),
                                                                            String.Join(@", ", deviceAttachedDate.ToArray()));
						dtnUserSBag.Add((int)user.ID, userSearchBag);
					}
					else
					{
						dtnUserSBag[(int)user.ID].Applications.Add(appBag);
						// Once true the flag stays true, which amounts to an OR over all of the
						// user's applications.
						dtnUserSBag[(int)user.ID].ConsumesLicense = dtnUserSBag[(int)user.ID].ConsumesLicense ?
																		true : bConsumesLicense;
					}
				}
			}

			return new List<UserSearchBag>(dtnUserSBag.Values);
		}

		/// <summary>
		/// Writes each row as one line of escaped cells joined by Separator, using UTF-8. The
		/// writer is flushed but not disposed, so the stream stays open and remains the caller's to
		/// close.
		/// </summary>
		public void ExportUserSearch(int iApplicationID, Stream stream, string[][] csvArr)
		{
			TextWriter tw = new StreamWriter(stream, Encoding.UTF8);
			foreach (string[] row in csvArr)
			{
				var rowBuf = new List<string>();
				foreach (string str in row)
				{
					string strValue = escapeString(str);
					rowBuf.Add(strValue);
				}

				tw.WriteLine(string.Join(this.Separator, rowBuf.ToArray()));
			}
			tw.Flush();
		}

		#region Private properties
		private string m_strSeparator;
		/// <summary>
		/// Read once and cached. If the session culture yields no separator, or there is no
		/// session, the invariant culture's list separator, a comma, is used.
		/// </summary>
		protected string Separator
		{
			get
			{
				if (m_strSeparator == null)
				{
					// Try to read the list separator from the user's session, this should work during normal operation.
					if (Session.CurrentSession != null)
					{
						m_strSeparator = Session.CurrentSession.Locale.CultureInfo.TextInfo.ListSeparator;
					}

					if (string.IsNullOrEmpty(m_strSeparator))
					{
						// This may work during unit tests. However, CultureInfo.CurrentCulture is not guaranteed to be
						// an invariant culture. Its value depends on surrounding settings e.g. control panel in Windows.
						m_strSeparator = CultureInfo.InvariantCulture.TextInfo.ListSeparator;
					}
				}

				return m_strSeparator;
			}
		}
		#endregion

		/// <summary>
		/// Line breaks become spaces and each quote is doubled. The value is wrapped in quotes when
		/// it contains the separator or a doubled quote, e.g. with separator ';' the text a;"b
		/// becomes "a;""b"; other values stay bare. strValue must not be null.
		/// </summary>
		public string escapeString(string strValue)
		{
			strValue = strValue.Replace("\r\n", " ");
			strValue = strValue.Replace("\n", " ");
			strValue = strValue.Replace(@"""", @"""""");
			if (strValue.IndexOf(Separator, StringComparison.Ordinal) > -1 || strValue.IndexOf(@"""""",StringComparison.Ordinal) > -1)
			{
				strValue = @"""" + strValue + @"""";
			}
			return strValue;
		}
	}
}
