/*
 * Validates a license, stores it and confirms it with a remote license server. Add parses the XML,
 * checks validity and, for support-and-update licenses, the server ID, then writes the license
 * inside an AutoTransaction. It calls Commit only if the server returns a genuine response with no
 * duplicate flag for this license; any throw before that disposes the transaction uncommitted.
 * m_LicCheck gathers settings, user counts, licenses, device usage, deploy packages and installed
 * .NET versions into one _LicCheck command. SendCommand tries a direct client connection first and
 * falls back to HTTP.
 */
using Privitix.Collections;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.License;
using Privitix.License.DAO;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Client;
using WelmeRel.Online.License.Command;
using NLog;
using System;
using System.Configuration;
using System.Net;

namespace WelmeRel.Online.License
{
	internal sealed class LicenseManager
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public void Add(string strLicenseXml)
		{
			// Null or empty XML is rejected before any transaction is opened.
			if (String.IsNullOrEmpty(strLicenseXml))
			{
				throw new ArgumentException("No license was provides", "strLicenseXml");
			}

			using (AutoTransaction tr = new AutoTransaction())
			{
				WelmeRelLicense license;
				// Any failure in parsing or key setup is rewrapped as InvalidLicenseException,
				// keeping only the original message.
				try
				{
					license = LicenseFactory.FromXml(strLicenseXml);
					license.FromXml(strLicenseXml);
					license.SetInternalKey();
				}
				catch (Exception err)
				{
					throw new InvalidLicenseException(String.Format("Invalid license file: Error {0}", err.Message));
				}

				if (!license.IsValid)
				{
					throw new InvalidLicenseException("Invalid license file");
				}

				SupportAndUpdateLicense suLicense = license as SupportAndUpdateLicense;
				if (suLicense != null)
				{
					// GetServerID throws if no server ID is stored in the site settings.
					string serverID = ServerID.GetServerID();
					if (suLicense.ServerID != serverID)
					{
						throw new InvalidLicenseException("Invalid Server ID");
					}
				}

				LicenseWriter writer = new LicenseWriter(license);

				// The license is written before the check, so the stored licenses that m_LicCheck
				// reads can include it and mark it as the new one.
				writer.Update();

				LicenseCheckResponse licCheck = m_LicCheck(license);
				// A null response means SendCommand could not reach the server or could not parse
				// the reply; SendCommand logs the problem instead of throwing.
				if (licCheck == null)
				{
					throw new LicenseException("License could not be validated. Please try again in 5 minutes");
				}

				if (!licCheck.IsGenuine())
				{
					throw new InvalidLicenseException("License check is not genuine");
				}

				// Only a duplicate flag on a key whose ID parses to this license's Guid blocks the
				// add. new Guid throws if a key ID is not a Guid string.
				if (licCheck.Keys.Exists(delegate (KeyInfo key)
				{
					return key.Duplicated && (new Guid(key.LicenseID) == license.LicenseID);
				}))
				{
					throw new LicenseInUseException("License is already in use");
				}

				tr.Commit();
			}
		}

		public LicenseCheckResponse Check()
		{
			// Runs the same check with no new license, so every lic_key_xml row is sent with 0 as
			// its new flag.
			return m_LicCheck(null);
		}

		private LicenseCheckResponse m_LicCheck(WelmeRelLicense newLicese)
		{
			m_nlog.Info("Check license is valid");
			LicCheckCmdBuilder cmdBuilder = new LicCheckCmdBuilder();

			using (AutoTransaction tr = new AutoTransaction())
			{
				#region LIC_SERVER
				DateTime nowUtc = DateTime.UtcNow;
				// Start of a 30-day window, used for new demo users and for device usage.
				DateTime last30DaysUtc = nowUtc - new TimeSpan(30, 0, 0, 0);
				string serverVersion = "3.0.0.2583";
				string adminEmail = null;

				// Try to get admin email from any portal. This may break if we have
				// more than one portal.
				ApplicationSearch appSearch = new ApplicationSearch();
				appSearch.LoadApplicationsByBoType("WelmeRel.SiteAdminApplication.SiteAdminApplication");
				foreach (Application app in appSearch.Applications)
				{
					UserCollection users = new UserCollection();
					users.LoadByApplication(app.ID);

					foreach (User user in users)
					{
						if (!String.IsNullOrEmpty(user.Email))
						{
							adminEmail = user.Email;
							break;
						}

						break;
					}
				}

				Privitix.License.DAO.UserSearchDAOSQL userSearch = LicenseDAOFactory.GetDAOFactory().GetUserSearchDAOSQL();

				DateTime systemDate = userSearch.GetFirstUserCreated();
				string dbType = Privitix.DAO.DAOFactory.DatabaseType;

				SiteSettings si = new SiteSettings();
				si.LoadByNamespace("welmerelserver");

				string timeZone = (string)si.GetValue("TimeZone", null, typeof(string), null);

				FRROW licServer = null;

				string serverID = ServerID.GetServerID();
				SupportLicenseManager supportLicenseManager = new SupportLicenseManager(serverID);
				int necessaryCredit = supportLicenseManager.GetNecessaryCredit(DateTime.UtcNow.Date);
				// If there is no support expiration date, DateTime.MinValue is sent in its place.
				DateTime expirationDate = DateTime.MinValue;
				Nullable<DateTime> supportAndUpdateExpirationDate = supportLicenseManager.GetExpirationDate();
				if (supportAndUpdateExpirationDate != null)
				{
					expirationDate = supportAndUpdateExpirationDate.Value;
				}

				string objectVersion = Environment.Version.ToString();
				string platorm = Environment.OSVersion.Platform.ToString();
				string osVersion = Environment.OSVersion.Version.ToString();
				// The lic_server row holds, in order: server version, admin email, first user
				// creation date, database type, time zone, server ID, required credit, support
				// expiration, runtime version, platform and OS version.
				licServer = new FRROW("lic_server", serverVersion, adminEmail, FRVAL.ToField(systemDate), dbType, timeZone, serverID, necessaryCredit, FRVAL.ToField(expirationDate), objectVersion, platorm, osVersion);

				cmdBuilder.AddRow(licServer);
				#endregion

				#region LIC_USER

				Privitix.License.LicenseManager lm = new Privitix.License.LicenseManager();
				lm.Reload();

				int maxUsers = lm.MaximumAllowedUsers; // Max paid users
				int licenseCount = lm.UsersThatRequiresLicense; // Paid active users
				int isExpress = lm.IsExpress ? 1 : 0; // Express license

				int activeUsers = userSearch.GetActiveUsers(); // Paid and free active users
				int expiredDemoUsers = 0; // No demo users
				int newDemoUsers = userSearch.GetDemoUsers(last30DaysUtc, nowUtc); // Number of new demo users the last 30 days

				FRROW licUser = new FRROW("lic_user",
					maxUsers,
					licenseCount,
					isExpress,
					activeUsers,
					expiredDemoUsers,
					newDemoUsers);

				cmdBuilder.AddRow(licUser);

				#endregion

				#region LIC_KEY_XML

				LicenseReader reader = new LicenseReader();

				foreach (WelmeRelLicense license in reader.LoadAll())
				{
					// The third field is 1 only for the stored license whose ID matches newLicese;
					// otherwise it is 0, and it is always 0 when called from Check.
					FRROW licLicense = new FRROW("lic_key_xml", license.ToXml(true), newLicese == null ? 0 : (license.LicenseID == newLicese.LicenseID) ? 1 : 0);

					cmdBuilder.AddRow(licLicense);
				}

				#endregion

				#region LIC_DEVICE_TYPE

				WelmeRel.Online.Directory.DeviceReader devReader = new WelmeRel.Online.Directory.DeviceReader();

				foreach (WelmeRel.Online.Directory.DeviceUsageBag deviceBag in devReader.GetUsage(last30DaysUtc, nowUtc))
				{
					FRROW licDeviceType = new FRROW("lic_device_type", deviceBag.Protocol, deviceBag.DeviceTypeName, deviceBag.DeviceCount);

					cmdBuilder.AddRow(licDeviceType);
				}

				#endregion

				#region LIC_DEPLOY_PACKAGE

				SlimDeployPackageReader deployPackageReader = new SlimDeployPackageReader();

				foreach (SlimDeployPackageBag spb in deployPackageReader.GetInstalledPackages())
				{
					FRROW licDeployPackage = new FRROW("lic_deploy_package", spb.Name, spb.Namespace, spb.Category, spb.Version);

					cmdBuilder.AddRow(licDeployPackage);
				}

				#endregion

				#region LIC_NET_FRAMEWORK

				// A detection failure, such as a missing registry key, is logged and drops only
				// the lic_net_framework rows; the rest of the command is still sent.
				try
				{
					NetFrameworkDetection netFrameworkDetection = new NetFrameworkDetection();
					foreach (NetFrameworkInfo netFrameworkInfo in netFrameworkDetection.GetInstalledVersions())
					{
						// We want do exclude the client profile (if it exists).
						if (String.Compare(netFrameworkInfo.Variant, "Client", true) != 0)
						{
							FRROW licNetFramework = new FRROW("lic_net_framework", netFrameworkInfo.Name, netFrameworkInfo.Version, netFrameworkInfo.Release);
							cmdBuilder.AddRow(licNetFramework);
						}
					}
				}
				catch (Exception exp)
				{
					m_nlog.ErrorException("Could not detect .Net Framework version.", exp);
				}

				#endregion

				// Data gathering commits before SendCommand, so the network calls run outside this
				// transaction.
				tr.Commit();
			}

			return SendCommand(cmdBuilder);
		}

		private LicenseCheckResponse SendCommand(FRCMD licBuilder)
		{
			LicenseCheckResponse response = null;
			try
			{
				// Server or server group
				String strAddr = ConfigurationManager.AppSettings["ServerAddress"];

				// When ServerAddress is set, it fixes the local address the client binds to, and
				// port 0 lets the system choose a port. A malformed address makes Parse throw,
				// which the outer catch turns into a null response.
				IPAddress localAddr = (strAddr != null) ? IPAddress.Parse(strAddr) : IPAddress.Any;
				IPEndPoint localEndPoint = new IPEndPoint(localAddr, 0);

				bool cmdSuccess = false;

				GenericCmd cmd = null;
				WelmeRelClientCmd client = new WelmeRelClientCmd(
					localEndPoint,
					"licensing.example",
					30175);
				// Any failure on the direct connection is swallowed and only switches to the HTTP
				// path; the connection is closed in either case.
				try
				{
					client.Connect("lic", "PASSWORD_PLACEHOLDER");
					cmd = client.CmdToServer(licBuilder);
					cmdSuccess = true;
				}
				catch
				{
					// Fail silently
				}
				finally
				{
					if (client.IsConnected)
						client.Disconnect();
				}

				if (!cmdSuccess)
				{
					WelmeRelClientHttp client2 = new WelmeRelClientHttp("licensing.example", 80);
					LoginCmdBuilder loginB = new LoginCmdBuilder("lic", "PASSWORD_PLACEHOLDER");
					client2.AddCmd(loginB);
					client2.AddCmd(licBuilder);

					// The HTTP batch sends a login and then the check, and the last reply is taken
					// as the check's answer.
					cmd = client2.Execute().Last();
				}

				// LicenseCheckResponse throws ArgumentException for a reply that is not _LicCheck;
				// the catch below logs it and null is returned.
				if (cmd != null)
					response = new LicenseCheckResponse(cmd);
			}
			catch (Exception exp)
			{
				m_nlog.ErrorException("Internal license server error", exp);
			}

			return response;
		}
	}
}
