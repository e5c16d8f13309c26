/*
 * Manager for measurement tables loaded from "*.measure" files, with "metric" as the default name
 * and one settings key used at all three levels. Unlike the base, its rescan merges files that
 * declare the same table name into one table.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NLog;


namespace Privitix.Localization
{
	public class MeasurementManager : LocaleManager<MeasurementTable, MeasurementTableFile>
	{
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

		public MeasurementManager( string strResourcePath )
			: base( strResourcePath )
		{
		}

        protected override string FileSearchString { get { return "*.measure"; } }
        protected override string DefaultResourceName { get { return "metric"; } }

        protected override string UserResourceSettingsKey { get { return SettingsKeys.MEASUREMENT_UNITS; } }
        protected override string ApplicationResourceSettingKey { get { return SettingsKeys.MEASUREMENT_UNITS; } }
        protected override string SiteResourceSettingKey { get { return SettingsKeys.MEASUREMENT_UNITS; } }

        protected override MeasurementTable CreateFallbackResource()
		{
			return new MeasurementTable();
		}

		/// <summary>
		/// Hashes by type only, so all MeasurementManager instances have the same hash code.
		/// </summary>
		public override int GetHashCode()
		{
			return GetType().GetHashCode();
		}

		/// <summary>
		/// Reloads all resources from the file system.
		/// </summary>
		public override IEnumerable<MeasurementTable> RescanResources()
		{
			// temporary storage in order to merge it later
			Dictionary<String, MeasurementTable> dict = new Dictionary<String, MeasurementTable>();
			// Builds every table before returning, unlike the base iterator. Example: two files
			// both named "metric": the first becomes the entry, and the second's Measures entries
			// are copied into it, replacing duplicate keys with an info log; if the first has null
			// Measures, the second's entries are dropped.
			foreach( string strFileName in FindFiles( ResourcePath, FileSearchString ) )
			{
				MeasurementTable resourceContainer = null;

				try
				{
					MeasurementTableFile resourceFile = new MeasurementTableFile();
					resourceContainer = resourceFile.LoadResource( strFileName );

					// The type test also filters out a null result from LoadResource.
					if( resourceContainer is MeasurementTable )
					{
						if( !dict.ContainsKey( resourceContainer.Name ) )
						{
							dict[ resourceContainer.Name ] = resourceContainer;
						}
						else
						{
							foreach( var entry in resourceContainer.Measures )
							{
								if( dict[ resourceContainer.Name ].Measures != null  )
								{
									if( dict[ resourceContainer.Name ].Measures.ContainsKey( entry.Key ) )
									{
										m_logger.Info( "Overwriting duplicate key: " + entry.Key );
									}
									dict[ resourceContainer.Name ].Measures[ entry.Key ] = entry.Value;
								}
							}
						}
					}
				}
				catch( Exception x )
				{
					m_logger.Error( "Error loading locale resource file = {0}", strFileName );
					m_logger.ErrorException( "Error loading resource file", x );
				}
			}
			return dict.Values;
		}
	}
}
