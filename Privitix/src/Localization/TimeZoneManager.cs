/*
 * Supplies time zones to the shared locale manager from data embedded in a separately loaded
 * assembly. The assembly is loaded once per instance on first use. Its zone.tab lists the zones,
 * and RescanResources turns each zone path into a resource name and parses it through
 * TimeZoneFile. Zones that fail are logged and skipped, and an unreadable zone.tab produces no
 * zones; Etc/UTC is the default.
 */
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Privitix.Threading;

namespace Privitix.Localization
{
	public class TimeZoneManager : LocaleManager<TimeZone, TimeZoneFile>, ITimeZoneProvider
	{
		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Static, so all instances serialize their assembly loads through one lock though each
		/// keeps its own assembly field.
		/// </summary>
		private static readonly ReaderWriterLock m_rwLock = new ReaderWriterLock();

		Assembly m_ResourceSatelliteAssembly = null;

		public TimeZoneManager()
			: base(String.Empty)
		{
		}

		protected override string FileSearchString
		{
			get { return "*"; }
		}

		protected override string DefaultResourceName
		{
			get { return "Etc/UTC"; }
		}

		protected override string UserResourceSettingsKey
		{
			get { return SettingsKeys.TIMEZONE; }
		}

		protected override string ApplicationResourceSettingKey
		{
			get { return SettingsKeys.TIMEZONE; }
		}

		protected override string SiteResourceSettingKey
		{
			get { return SettingsKeys.TIMEZONE; }
		}

		protected override TimeZone CreateFallbackResource()
		{
			return new TimeZone();
		}

		/// <summary>
		/// Depends only on the runtime type, so all managers of one type hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			return this.GetType().GetHashCode();
		}

		string m_strEmbededResourceBasePath = "Privitix.Localization.ZoneInfo.zoneinfo.";
		protected virtual String EmbededResourceBasePath
		{
			get { return m_strEmbededResourceBasePath; }
		}

		protected virtual Assembly GetResourceSatelliteAssembly()
		{
			// Checked again under the writer lock so two threads that both saw null load the
			// assembly once.
			if (m_ResourceSatelliteAssembly == null)
			{
				using (TimedReaderWriterLock.WriterLock(m_rwLock, "TimeZoneManager.GetResourceSatelliteAssembly"))
				{
					if (m_ResourceSatelliteAssembly == null)
					{
						try
						{
							AssemblyName name = new AssemblyName(string.Format("Privitix.Localization.ZoneInfo"));

							m_ResourceSatelliteAssembly = Assembly.Load(name);
						}
						catch (Exception ex)
						{
							String errMessage = "Could not load Resource assembly Privitix.Localization.ZoneInfo.";
							m_nlog.ErrorException(ex.GetType().ToString(), ex);
							m_nlog.Error("Could not load Resource assembly Privitix.Localization.ZoneInfo");
							throw new FileLoadException(errMessage);
						}
					}
				}
			}

			return m_ResourceSatelliteAssembly;
		}

		public virtual ZoneTab GetZoneTab()
		{
			ZoneTab zoneTab = null;

			// A failed assembly load throws FileLoadException, an IOException, so it is caught
			// here too and null is returned.
			try
			{
				Assembly assembly = GetResourceSatelliteAssembly();

				using (Stream s = assembly.GetManifestResourceStream((this.EmbededResourceBasePath + "zone.tab")))
				{
					zoneTab = new ZoneTab(s);
				}
			}
			catch (IOException ioex)
			{
				m_nlog.ErrorException(ioex.GetType().ToString(), ioex);
				m_nlog.Error("Could not load zone.tab. Default to UTC");
			}

			return zoneTab;
		}

		/// <summary>
		/// Iterator: nothing loads until the caller enumerates, and each zone is read as it is
		/// reached.
		/// </summary>
		public override IEnumerable<TimeZone> RescanResources()
		{
			ZoneTab zoneTab = GetZoneTab();

			if (zoneTab != null)
			{
				Assembly assembly = GetResourceSatelliteAssembly();

				foreach (ZoneDescription zone in zoneTab.Zones)
				{
					TimeZone belroVel = null;

					try
					{
						// Slashes become dots: zone America/New_York maps to the base path plus
						// America.New_York.
						String strCompleteResourcePath = this.EmbededResourceBasePath + zone.ZonePath.Replace("/", ".");
						TimeZoneFile resourceFile = new TimeZoneFile(zone);

						using (Stream s = assembly.GetManifestResourceStream(strCompleteResourcePath))
						{
							belroVel = resourceFile.LoadResource(s);
						}
					}
					catch (Exception e)
					{
						m_nlog.Error("Error loading locale resource file = {0}", Path.Combine(ResourcePath, zone.ZonePath));
						m_nlog.ErrorException("Error loading resource file", e);
					}

					if (belroVel != null)
					{
						yield return belroVel;
					}
				}
			}
		}
	}
}
