/*
 * ProfilerManager collects timings into named channels, keeps a separate set for each thread, and
 * aggregates them into shared calculation channels. Each calculation channel is keyed by the hash
 * code of a channel configuration. Profile and EndProfile bracket one measurement; EndProfile
 * feeds the finished measure into every calculation channel configured for that name. Init lazily
 * loads the configuration, schedules ProfilerFlushTask runs that carry channel hashes, and maps
 * channel names to log targets. Flush removes a calculation channel and prints it to the targets
 * for its name, so each flush starts a new aggregation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privitix.Scheduling;
using Privitix.Scheduling.Parameters;
using Privitix.Scheduling.Triggers;
using Privitix.Threading;
using NLog;

namespace Privitix.Profiling {
	public static class ProfilerManager {
		/// <summary>
		/// Created only in Init, and only when a configuration was loaded.
		/// </summary>
		private static Scheduler _scheduler = null;
		/// <summary>
		/// Set in Init's finally block even when loading throws, so Profile and AddTarget do not
		/// call Init again after a failed load.
		/// </summary>
		private static bool _bInit = false;
		private static ProfilerConfiguration _config = null;
		/// <summary>
		/// One shared instance, but its dictionary is ThreadStatic, so each thread sees only its
		/// own measure channels.
		/// </summary>
		private static MeasureChannelCollection _measureChannels = new MeasureChannelCollection();
		/// <summary>
		/// Keyed by ChannelConfig hash code; Flush(int) removes entries, and EndProfile recreates
		/// them on the next measure.
		/// </summary>
		private static Dictionary<int, CalcChannel> _calcChannels = new Dictionary<int, CalcChannel>();
		/// <summary>
		/// Keyed by channel name; one name can hold several targets, and duplicates are kept.
		/// </summary>
		private static Dictionary<string, List<ILogTarget>> _channelLoggers = new Dictionary<string, List<ILogTarget>>();
		private static ReaderWriterLock _rwCalcLock = new ReaderWriterLock();
		private static ReaderWriterLock _rwLoggerLock = new ReaderWriterLock();
		private static Logger _nlog = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Serializes every Print call made by Flush(int), across all targets.
		/// </summary>
		private static object _printLock = new object();

		private class MeasureChannelCollection {
			[ThreadStatic]
			private static Dictionary<string, MeasureChannel> _measureChannels = null;

			private Dictionary<string, MeasureChannel> MeasureChannels {
				get {
					// Created lazily on each thread's first access, because a ThreadStatic field
					// is null on every thread but the one that first set it.
					return _measureChannels ?? (_measureChannels = new Dictionary<string, MeasureChannel>());
				}
			}

			/// <summary>
			/// Returns the calling thread's channel for this name and creates it on first use, so
			/// one object is reused for every measurement of that name on that thread.
			/// </summary>
			internal MeasureChannel GetMeasureChannel(string strChannel) {
				MeasureChannel oChannel = null;
				if (!MeasureChannels.TryGetValue(strChannel, out oChannel)) {
					oChannel = new MeasureChannel(strChannel);
					MeasureChannels[strChannel] = oChannel;
				}
				return oChannel;
			}
			/// <summary>
			/// Yields lazily from the calling thread's dictionary, and only the channels whose
			/// IsUsed is true.
			/// </summary>
			internal IEnumerable<MeasureChannel> ActiveMeasureChannels {
				get {
					foreach (MeasureChannel channel in MeasureChannels.Values) {
						if (channel.IsUsed) {
							yield return channel;
						}
					}
				}
			}

			/// <summary>
			/// The entry stays in the dictionary; this only ends an in-use measure and returns it,
			/// or returns null if the channel is unknown or idle.
			/// </summary>
			internal MeasureChannel Remove(string strChannel) {
				MeasureChannel oChannel = null;
				if (MeasureChannels.TryGetValue(strChannel, out oChannel)) {
					if (oChannel.IsUsed)
						oChannel.EndMeasure();
					else
						oChannel = null;
				}
				return oChannel;
			}
		}

		public static ILogTarget GetTarget(Type targetType) {
			ILogTarget output = null;

			// The runtime type must equal targetType exactly, so a subclass does not match; the
			// first match wins and null means none.
			if (_config != null && _config.Targets.Exists(targetConfig => targetConfig.Target.GetType() == targetType)) {
				output = _config.Targets.Find(targetConfig => targetConfig.Target.GetType() == targetType).Target;
			}

			return output;
		}

		public static string GetProfilingSelectLabel(string strSelect) {
			string strLabel = strSelect;
			// Starts past the string's end, so if no keyword is found, the check at the end fails
			// and the full text is kept.
			int iLength = strSelect.Length + 1;

			int iIndex = 0;

			// The earliest of the four keywords sets the cut. For "UPDATE T SET a=1 WHERE b=2",
			// SET is at 8 and WHERE at 16, so the label is "UPDATE T".
			iIndex = strSelect.IndexOf(" WHERE ", StringComparison.InvariantCultureIgnoreCase);
			if (iIndex != -1 && iLength > iIndex)
				iLength = iIndex;

			iIndex = strSelect.IndexOf(" SET ", StringComparison.InvariantCultureIgnoreCase);
			if (iIndex != -1 && iLength > iIndex)
				iLength = iIndex;

			iIndex = strSelect.IndexOf(" VALUES ", StringComparison.InvariantCultureIgnoreCase);
			if (iIndex != -1 && iLength > iIndex)
				iLength = iIndex;

			iIndex = strSelect.IndexOf(" AND ", StringComparison.InvariantCultureIgnoreCase);
			if (iIndex != -1 && iLength > iIndex)
				iLength = iIndex;

			// A keyword at index 0 gives length 0, which fails this check, so the whole text is
			// kept.
			if (iLength > 0 && iLength < strSelect.Length) {
				strLabel = strSelect.Substring(0, iLength);
			}

			// Only CRLF pairs are replaced, after truncation; a lone LF remains.
			strLabel = strLabel.Replace("\r\n", " ");

			return strLabel;
		}

		private static void Init() {
			try {
				// Double-checked: the unlocked test skips the lock once loaded, and the test under
				// the writer lock stops two threads from both loading.
				if (_config == null) {
					using (TimedReaderWriterLock.WriterLock(_rwCalcLock)) {
						if (_config == null) {
							try {
								_config = ProfilerConfiguration.Load();
								if (_config != null) {
									_scheduler = new Scheduler("Profiler Scheduler");
									// Scheduler is not started until all the tasks and triggers are completely setup.

									if (_config.Channels != null) {
										// Channels whose PeriodConfig keys are equal share one
										// list, so they are flushed by a single scheduled task.
										Dictionary<ProfilerConfiguration.ChannelConfig.PeriodConfig, List<int>> dictPeriodChannelHashes = new Dictionary<ProfilerConfiguration.ChannelConfig.PeriodConfig, List<int>>();
										foreach (ProfilerConfiguration.ChannelConfig channelConfig in _config.Channels) {
											// Only "interval" and "daily" periods get a task;
											// "none" channels are flushed only by explicit Flush
											// calls.
											if (channelConfig.Period.Kind.ToLowerInvariant() == "interval" || channelConfig.Period.Kind.ToLowerInvariant() == "daily") { // Interval kind
												if (!dictPeriodChannelHashes.ContainsKey(channelConfig.Period))
													dictPeriodChannelHashes[channelConfig.Period] = new List<int>();

												// ProfilerFlushTask reads these hashes back from the
												// "Channels" parameter and passes each one to
												// Flush(int).
												dictPeriodChannelHashes[channelConfig.Period].Add(channelConfig.GetHashCode());
											} else if (channelConfig.Period.Kind.ToLowerInvariant() == "none") {

											} else {
												_nlog.Error("Unknown period kind found in Profiler.config. {0}", channelConfig.Period.Kind);
											}
										}

										foreach (KeyValuePair<ProfilerConfiguration.ChannelConfig.PeriodConfig, List<int>> keyValue in dictPeriodChannelHashes) {
											Dictionary<string, ITaskParameter> dictParameters = new Dictionary<string, ITaskParameter>();
											dictParameters["Channels"] = new ArrayParameter(keyValue.Value.ConvertAll<object>(hash => hash).ToArray(), false);

											if (keyValue.Key.Kind.ToLowerInvariant() == "interval") {
												// The id joins the kind as written with the
												// interval, giving one task per distinct period.
												string strTaskId = keyValue.Key.Kind + "_" + keyValue.Key.Interval;

												TaskDescription oTask = new TaskDescription(strTaskId, "Profiling", typeof(ProfilerFlushTask), dictParameters);
												IntervalTrigger oTrigger = new IntervalTrigger(keyValue.Key.Interval, DateTime.UtcNow, 0, true);
												_scheduler.Schedule(oTask, oTrigger);
											} else if (keyValue.Key.Kind.ToLowerInvariant() == "daily") {
												string strTaskId = keyValue.Key.Kind + "_" + keyValue.Key.Time;

												TaskDescription oTask = new TaskDescription(strTaskId, "Profiling", typeof(ProfilerFlushTask), dictParameters);
												// Fires once a day at the configured time of day.
												DailyTrigger oTrigger = new DailyTrigger(keyValue.Key.Time.Hours, keyValue.Key.Time.Minutes, keyValue.Key.Time.Seconds, 0, true);
												_scheduler.Schedule(oTask, oTrigger);
											}
										}
									}

									// Targets are wired before Start, so the first scheduled flush
									// already finds them in _channelLoggers.
									foreach (ProfilerConfiguration.TargetConfig targetConfig in _config.Targets) {
										foreach (string strChannel in targetConfig.Channels) {
											if (targetConfig.Target != null) {
												if (_config.HasChannelConfig(strChannel)) {
													targetConfig.Target.Print(strChannel, "Profiler config loaded for " + strChannel);
												}
												if (!_channelLoggers.ContainsKey(strChannel))
													_channelLoggers[strChannel] = new List<ILogTarget>();

												_channelLoggers[strChannel].Add(targetConfig.Target);
											}
										}
									}

									// Now the logging has been setup. Start the scheduler.
									_scheduler.Start();
								}
							} finally {
								_bInit = true;
							}
						}
					}
				}
			} catch (Exception oError) {
				// The error is logged and not rethrown; _config may stay null, and every public
				// method then does nothing.
				_nlog.ErrorException("Could not load Profiler.config.", oError);
			}
		}
		/// <summary>
		/// Records a measurement with no work between its start and end, keeping only the label.
		/// </summary>
		public static void ProfileOneShot(string strChannel, string strLabel) {
			Profile(strChannel, strLabel);
			EndProfile(strChannel);
		}

		public static void ProfileErrorWithFileLog(string strLabel) {
			// Also writes the label to the NLog error log before the "Error" channel measurement.
			LogManager.GetCurrentClassLogger().Error(strLabel);
			ProfileOneShot("Error", strLabel);
		}

		public static void ProfileError(string strLabel) {
			ProfileOneShot("Error", strLabel);
		}

		public static void Profile(string strChannel, string strLabel) {
			// Special test
			if (strChannel == "Error" && strLabel == "RoundTrip is denied database access.") {
			} else {
				// Lazy initialization happens here and in AddTarget only; EndProfile, Peek and
				// Flush do nothing until one of them has run.
				if (!_bInit) { Init(); }
				// Names without a channel configuration are ignored.
				if (_config != null && _config.HasChannelConfig(strChannel)) {
					MeasureChannel mChannel = _measureChannels.GetMeasureChannel(strChannel);
					if (mChannel != null)
						mChannel.AddLabel(strLabel);
				}
			}
		}

		public static void EndProfile(string strChannel) {
			int[] arrHashCodes = null;
			// One name can match several configurations, and the measure is added once per hash
			// code.
			if (_config != null && (arrHashCodes = _config.GetChannelHashCodes(strChannel)).Length != 0) {
				// Null when Profile was not called first on this thread, so an unmatched
				// EndProfile does nothing.
				MeasureChannel oChannel = _measureChannels.Remove(strChannel);
				if (oChannel != null) {
					for (int i = 0; i < arrHashCodes.Length; i++) {
						CalcChannel calcChannel = null;
						// First try under a reader lock; the writer lock is taken, and the lookup
						// repeated, only when the entry is missing.
						using (TimedReaderWriterLock.ReaderLock(_rwCalcLock)) {
							_calcChannels.TryGetValue(arrHashCodes[i], out calcChannel);
						}
						if (calcChannel == null) {
							using (TimedReaderWriterLock.WriterLock(_rwCalcLock)) {
								if (!_calcChannels.TryGetValue(arrHashCodes[i], out calcChannel)) {
									ProfilerConfiguration.ChannelConfig channelConfig = _config.GetChannelConfig(arrHashCodes[i]);
									if (channelConfig != null && channelConfig.Period != null) {
										double iPeriodLength = channelConfig.Period.GetPeriodLength();
										// A positive period length gives a period-aware
										// CalcChannel; otherwise the default constructor is used.
										if (iPeriodLength > 0d)
											calcChannel = new CalcChannel(strChannel, iPeriodLength);
									}

									if (calcChannel == null)
										calcChannel = new CalcChannel(strChannel);

									_calcChannels[arrHashCodes[i]] = calcChannel;
								}
							}
						}

						calcChannel.AddMeasure(oChannel);
					}

					// A finished "Waiting" measure stamps its time on every channel still in use
					// on this thread.
					if (oChannel.Name == "Waiting") {
						foreach (MeasureChannel channel in _measureChannels.ActiveMeasureChannels) channel.Waiting = oChannel.Time;
					}
				}
			}
		}

		public static void Peek(ILogTarget target) {
			if (_config != null && target != null) {
				// Channels that share a name are visited once for each of their configurations, so
				// the same hash codes can be printed more than once.
				target.ClearTemporaryChannelData();
				foreach (ProfilerConfiguration.ChannelConfig channelConfig in _config.Channels) {
					int[] arrHashCodes = _config.GetChannelHashCodes(channelConfig.Name);
					if (arrHashCodes != null) {
						for (int i = 0; i < arrHashCodes.Length; i++) {
							int iHashCode = arrHashCodes[i];
							CalcChannel calcChannel;
							using (TimedReaderWriterLock.ReaderLock(_rwCalcLock)) {
								_calcChannels.TryGetValue(iHashCode, out calcChannel);
							}

							CalcChannel calcChannelClone = null;
							if (calcChannel != null) {
								// The target gets a clone, so it prints a snapshot while other
								// threads keep adding to the live channel.
								calcChannelClone = calcChannel.Clone();

								target.PrintPeek(calcChannelClone);
							}
						}
					}
				}
			}
		}

		public static void Flush() {
			if (_config != null) {
				foreach (ProfilerConfiguration.ChannelConfig channelConfig in _config.Channels) {
					// Flushes by name, so channels whose configurations share a name print once
					// per configuration; the extra passes find nothing left.
					Flush(channelConfig.Name);
				}
			}
		}

		public static void Flush(string strChannel) {
			if (_config != null && _config.HasChannelConfig(strChannel)) {
				int[] arrHashCodes = _config.GetChannelHashCodes(strChannel);
				if (arrHashCodes != null) {
					for (int i = 0; i < arrHashCodes.Length; i++) {
						Flush(arrHashCodes[i]);
					}
				}
			}
		}

		public static void Flush(int iChannelHash) {
			if (_config != null) {
				CalcChannel calcChannel = null;
				// Removing the entry under the writer lock means no measure reaches it after this
				// point, and the next EndProfile starts a new one.
				using (TimedReaderWriterLock.WriterLock(_rwCalcLock)) {
					if (_calcChannels.TryGetValue(iChannelHash, out calcChannel)) {
						_calcChannels.Remove(iChannelHash);
					}
				}

				if (calcChannel != null) {

					List<ILogTarget> targets = null;
					using (TimedReaderWriterLock.ReaderLock(_rwLoggerLock)) {
						// Targets are found by the calc channel's name, not by its hash.
						_channelLoggers.TryGetValue(calcChannel.Name, out targets);
					}

					if (targets != null) {
						foreach (ILogTarget target in targets) {
							using (TimedLock.Lock(_printLock)) {
								target.Print(calcChannel);
							}
						}
					}
				}
			}
		}

		public static void AddTarget(ILogTarget target) {
			if (!_bInit) { Init(); }
			if (_config != null) {
				using (TimedReaderWriterLock.WriterLock(_rwLoggerLock)) {
					// Adds the target to every configured channel name; calling this twice adds it
					// twice.
					foreach (string channelName in _config.Channels.ConvertAll<string>(cc => cc.Name)) {
						if (!_channelLoggers.ContainsKey(channelName)) {
							_channelLoggers[channelName] = new List<ILogTarget>();
						}
						_channelLoggers[channelName].Add(target);
					}
				}
			}
		}
	}
}
