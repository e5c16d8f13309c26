using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using System.IO;

using NLog;

namespace Privitix.Profiling
{
	/// <summary>
	/// Settings from Profiler.config in the application base folder, merged with every
	/// "*.Profiler.config" beside it.
	/// </summary>
	[XmlRoot("Profiler")]
	public class ProfilerConfiguration
	{
		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();


		private static readonly int[] EMPTY_ARR = new int[0];

		private Dictionary<string, int[]> m_ChannelConfigs = new Dictionary<string, int[]>();
		private Dictionary<int, ProfilerConfiguration.ChannelConfig> _channelConfigMap = new Dictionary<int, ChannelConfig>();

		private List<ChannelConfig> m_Channels;
		private List<TargetConfig> m_Targets;

		/// <summary>
		/// Defines channels
		/// </summary>
		[XmlArrayItem("Channel")]
		public List<ChannelConfig> Channels
		{
			get { return m_Channels; }
			set { m_Channels = value; }
		}

		/// <summary>
		/// Defines the profiling targets
		/// </summary>
		[XmlArrayItem("Target")]
		public List<TargetConfig> Targets
		{
			get { return m_Targets; }
			set { m_Targets = value; }
		}

		public int[] GetChannelHashCodes(string strChannel)
		{
			int[] arrHashCodes = null;
			m_ChannelConfigs.TryGetValue(strChannel, out arrHashCodes);
			// An unknown name returns a shared empty array, never null; callers must not write to
			// it.
			return arrHashCodes ?? EMPTY_ARR;
		}

		public bool HasChannelConfig(string strChannel)
		{
			return GetChannelHashCodes(strChannel).Length != 0;
		}

		public ChannelConfig GetChannelConfig(int iChannelHash)
		{
			ChannelConfig channelConfig = null;
			this._channelConfigMap.TryGetValue(iChannelHash, out channelConfig);
			return channelConfig;
		}

		/// <summary>
		/// Loads the profiler.config
		/// </summary>
		/// <returns></returns>
		public static ProfilerConfiguration Load()
		{
			ProfilerConfiguration retVal = null;
			// Load profiler config
			string strConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiler.config");
			// Without the main file, no plugin file is read and null is returned.
			if (File.Exists(strConfigFile)) {
				using (FileStream fs = new FileStream(strConfigFile, FileMode.Open, FileAccess.Read)) {
					XmlSerializer xs = new XmlSerializer(typeof(ProfilerConfiguration));
					retVal = xs.Deserialize(fs) as ProfilerConfiguration;
				}

				// *.profiler.config files loading
				ProfilerConfiguration pluginConfig = null;
				// The pattern does not match Profiler.config itself, only prefixed files, so the
				// main file is not merged twice.
				string[] configFiles = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.Profiler.config");
				for (int i = 0; i < configFiles.Length; i++) {
					using (FileStream fs = new FileStream(configFiles[i], FileMode.Open, FileAccess.Read)) {
						try {
							XmlSerializer xs = new XmlSerializer(typeof(ProfilerConfiguration));
							pluginConfig = xs.Deserialize(fs) as ProfilerConfiguration;

							{
								// Merge the configs

								// Load Channels
								for (int iChannelIndex = 0; iChannelIndex < pluginConfig.Channels.Count; iChannelIndex++) {
									// Channel names already present win: a plugin channel with the
									// same name is skipped.
									if (!retVal.Channels.Exists(
										delegate(ChannelConfig c)
										{
											return c.Name == pluginConfig.Channels[iChannelIndex].Name;
										}
										)) {
										retVal.Channels.Add(pluginConfig.Channels[iChannelIndex]);
									}
								}

								// Load Targets
								for (int iTargetIndex = 0; iTargetIndex < pluginConfig.Targets.Count; iTargetIndex++) {
									try {
										TargetConfig targetConfig = retVal.Targets.Find(
											delegate(TargetConfig tc)
											{
												// Targets match by the type of the created
												// ILogTarget, so reading Target here loads the
												// assembly and creates the instance.
												return tc != null && tc.Target.GetType() == pluginConfig.Targets[iTargetIndex].Target.GetType();
											});
										if (targetConfig == null) {
											retVal.Targets.Add(pluginConfig.Targets[iTargetIndex]);
										} else {
											// For a matching target, only its channel list is
											// merged; the plugin's template is ignored.
											foreach (string strChannel in pluginConfig.Targets[iTargetIndex].Channels) {
												if (!targetConfig.ChannelExists(strChannel)) {
													targetConfig.AddChannel(strChannel);
												}
											}
										}
									} catch {
									}
								}
							}
						} catch {
						}
					}
				}

				 
				// Populate channel hash
				// Since this file could be loaded during runtime, we can not use a static hash
				// So we pre calculate it
				try {
					Dictionary<string, List<int>> channelConfigsTemp = new Dictionary<string, List<int>>();

					foreach (ChannelConfig cc in retVal.Channels) {
						if (!channelConfigsTemp.ContainsKey(cc.Name))
							channelConfigsTemp[cc.Name] = new List<int>();

						// Key is name XOR period hash, so two channels with the same name but
						// different periods both get entries. Equal hashes share one slot, the
						// later one winning.
						int iChannelHash = cc.GetHashCode();
						channelConfigsTemp[cc.Name].Add(iChannelHash);

						retVal._channelConfigMap[iChannelHash] = cc;
					}

					foreach (KeyValuePair<string, List<int>> kvp in channelConfigsTemp) {
						retVal.m_ChannelConfigs[kvp.Key] = kvp.Value.ToArray();
					}
				} catch {
				}
			}

			return retVal;
		}



		public class ChannelConfig
		{
			private string m_strName;
			private string m_strPrefix;
			private PeriodConfig m_Period;


			/// <summary>
			/// Gets or sets a name for this channel
			/// </summary>
			public string Name
			{
				get { return m_strName; }
				set { m_strName = value; }
			}

			/// <summary>
			/// Gets or sets the prefix of this channel
			/// </summary>
			public string Prefix
			{
				get { return m_strPrefix; }
				set { m_strPrefix = value; }
			}

			/// <summary>
			/// Gets and sets the profiling period
			/// </summary>
			public PeriodConfig Period
			{
				get { return m_Period; }
				set { m_Period = value; }
			}

			public override int GetHashCode()
			{
				// ChannelConfig does not override Equals, so this hash only serves as a lookup key
				// in the maps above.
				return (m_strName==null?string.Empty.GetHashCode():m_strName.GetHashCode()) ^ (m_Period==null?0:m_Period.GetHashCode());
			}

			/// <summary>
			/// Defines a time period
			/// </summary>
			public class PeriodConfig
			{
				[XmlAttribute("time")]
				public string m_strTime;

				private string m_strKind;
				private int m_iInterval;

				/// <summary>
				/// Defines the kind of period
				/// 
				/// Valid options:
				/// 
				///		- Interval: []
				///		- Time: []
				/// </summary>
				[XmlAttribute("kind")]
				public string Kind
				{
					get { return m_strKind; }
					set { m_strKind = value; }
				}


				/// <summary>
				/// Specifies the profiling interval
				/// </summary>
				[XmlAttribute("interval")]
				public int Interval
				{
					// Set in seconds, read back in milliseconds. Example: interval="30" reads as
					// 30000.
					get { return m_iInterval * 1000; }
					set { m_iInterval = value; }
				}

				/// <summary>
				/// Gets the time of day of the period
				/// </summary>
				[XmlIgnore]
				public TimeSpan Time
				{
					// Parsed on every read; a malformed time attribute throws here and not at load
					// time.
					get { return m_strTime == null ? TimeSpan.Zero : TimeSpan.Parse(m_strTime); }
				}

				public override int GetHashCode()
				{
					return (Kind == null ? string.Empty.GetHashCode() : Kind.GetHashCode()) ^ (m_strTime == null ? string.Empty.GetHashCode() : m_strTime.GetHashCode()) ^ m_iInterval.GetHashCode();
				}

				public override bool Equals(object obj)
				{
					// Equality by hash: different periods whose hashes collide count as equal.
					return obj is PeriodConfig && obj.GetHashCode().Equals(GetHashCode());
				}

				public double GetPeriodLength()
				{
					double retVal = 0.0;

					// Kind is null when the attribute is absent, and this then throws.
					if (this.Kind.ToLowerInvariant() == "time") {
						// Seconds from now until the time of day in UTC; negative once that time
						// has passed today.
						retVal = this.Time.TotalSeconds - DateTime.UtcNow.TimeOfDay.TotalSeconds;
					} else if (this.Kind.ToLowerInvariant() == "interval") {
						// Returns the raw seconds, unlike Interval, which returns milliseconds.
						retVal = m_iInterval;
					} else {
						retVal = 0.0;
					}

					return retVal;
				}
			}
		}

		/// <summary>
		/// A target for profiling
		/// </summary>
		public class TargetConfig
		{
			[XmlAttribute("channels")]
			public string m_strChannels;
			[XmlAttribute("assembly")]
			public string m_strAssemblyName;
			[XmlAttribute("type")]
			public string m_strTypeName;
			private TemplateConfig m_strTemplate;

			private ILogTarget m_target = null;


			/// <summary>
			/// Gets or sets the template for the output of this profiling target
			/// </summary>
			[XmlElement("Template")]
			public TemplateConfig Template
			{
				get { return m_strTemplate; }
				set { m_strTemplate = value; }
			}

			/// <summary>
			/// Gets the channels, defined separated by comma (,)
			/// </summary>
			[XmlIgnore]
			public string[] Channels
			{
				get
				{
					// Throws when the channels attribute is missing; empty parts stay as empty
					// names.
					List<string> retVal = new List<string>(m_strChannels.Split(new char[] { ',' }));
					return retVal.ConvertAll<string>(delegate(string c) { return c.Trim(); }).ToArray();
				}
			}

			/// <summary>
			/// Gets the utility that should be used for output
			/// </summary>
			[XmlIgnore]
			public ILogTarget Target
			{
				get
				{
					// Created once and cached; if creation fails, the next read tries again.
					if (m_target == null) {
						// Load dynamically using assembly
						try {
							Assembly thisAssembly = Assembly.Load(m_strAssemblyName);
							m_target = thisAssembly.CreateInstance(m_strTypeName) as ILogTarget;
							if (m_target != null && this.Template != null) {
								m_target.TemplateHeader = this.Template.Header;
								m_target.TemplateLabel = this.Template.Label;
								m_target.TemplateFooter = this.Template.Footer;
								m_target.Sort = this.Template.Sort;
							}
						} catch (Exception ex) {
							m_nlog.ErrorException(string.Format("Could not create LogTarget instance. Assembly = {0} Type = {1}", m_strAssemblyName, m_strTypeName), ex);
						}
					}

					// Return the instance
					return m_target;
				}
			}

			internal void AddChannel(string strChannel)
			{
				// Appends without trimming, so entries match Channels after their own trim.
				m_strChannels = m_strChannels + "," + strChannel;
			}

			internal bool ChannelExists(string strChannel)
			{
				// Commas wrap both sides so that "ab" does not match inside "xab,c"; spaces around
				// entries stop a match.
				return ("," + m_strChannels + ",").IndexOf("," + strChannel + ",") > -1;
			}

			/// <summary>
			/// A target template
			/// </summary>
			public class TemplateConfig
			{
				/* Header */
				[XmlElement("Header")]
				public string Header;

				/* Template (ex. Label + Time) */
				[XmlElement("Label")]
				public string Label;

				/* End */
				[XmlElement("Footer")]
				public string Footer;

				/// <summary>
				/// The sorting variable name and order
				/// 
				/// Valid variable names are without the [ ] defined by print
				/// </summary>
				[XmlAttribute("sort")]
				public string Sort;
			}
		}


	}
}
