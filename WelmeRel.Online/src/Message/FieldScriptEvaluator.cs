/*
 * Runs field scripts: small scripts that each compute one output message field from a gate
 * message's records, track point and user. The public Run overloads narrow down to the protected
 * Run, which first stores the current script, track point, records and user in instance fields and
 * then evaluates the script. The names exposed in Initialize read those same fields, so a script
 * sees whatever Run stored just before it. Because that state lives on the instance, RunInParallel
 * keeps a pool of evaluators and gives each one to only one message at a time.
 */
namespace WelmeRel.Online.Message
{
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using WelmeRel.Online.Scripting;
	using Jint.Delegates;
	using Privitix.Parallel;
	using Privitix.Collections;
	using Privitix.Geo;
	using Privitix.Message;
	using Privitix.Directory;

	public class FieldScriptEvaluator : ScriptEvaluator
	{
		/// <summary>
		/// Step limit handed to the base evaluator through m_GetMaxSteps; the static constructor
		/// may replace the default of 200 with a site setting.
		/// </summary>
		protected static readonly int MAX_STEPS = 200;

		static FieldScriptEvaluator()
		{
			// Any failure while reading the setting is swallowed, so the default of 200 stays in
			// force and is still logged below.
			try{
				var siteSettings = SettingsManager.GetSiteSettings();
				var steps = siteSettings.GetValue("FieldScriptMaxSteps");
				if(steps != null) MAX_STEPS = (int) steps;
				
			}catch(Exception){}
			
			m_nlog.Info("FieldScriptMaxSteps: {0}", MAX_STEPS);
			
			LoadExtenders<FieldScriptEvaluator>();
		}

		/// <summary>
		/// Starts as a wrapper over null records so "fields" always has an object to return, even
		/// before the first run.
		/// </summary>
		GateMessageRecordsExposable m_currentInputRecords = new GateMessageRecordsExposable(null);

		protected override void Initialize()
		{
			// Each factory reads the evaluator's current fields rather than capturing values now,
			// so what scripts see follows the state set by the protected Run.
			Expose("trackPoint", () =>
			{
				return new TrackPointExposable(Engine.Global, m_currentTrackPoint);
			});

			Expose("nonLinear", () =>
			{
				return new Jint.Delegates.Func<string, object, object>(ScriptMethodsFacade.nonLinear);
			});
						
			Expose("fields", () =>
			{
				return m_currentInputRecords;
			});
			
			Expose("user", () =>
			{
				return new UserIDOnlyExposable(m_iUserID);
			});

			base.Initialize();
		}

		protected override void m_StartProfiling()
		{
			// Labels the profile with the current script's FriendlyName, so m_currentFieldScript
			// must already be set when profiling starts.
			Privitix.Profiling.ProfilerManager.Profile("FieldScript", m_currentFieldScript.FriendlyName);
		}

		protected override void m_EndProfiling()
		{
			Privitix.Profiling.ProfilerManager.EndProfile("FieldScript");
		}

		protected override int m_GetMaxSteps()
		{
			return MAX_STEPS;
		}
		
		public List<GateMessageRecord> TestRun (IEnumerable<GateMessageRecord> records, List<MessageFieldDictionaryScript> listScripts, TrackPoint tp, int iUserID)
		{
			m_bIsTestRun = true;
			m_bUseSharedEngine = false;
			return Run(records, listScripts, tp, iUserID);
		}

		protected GateMessageRecord Run (GateMessageRecordsExposable inputRecords, MessageFieldDictionaryScript fe, TrackPoint tp, int iUserID)
		{
			// These fields must be assigned before Run(fe), because the exposed "trackPoint",
			// "fields" and "user" values and the extender properties read them during evaluation.
			m_currentTrackPoint = tp;
			m_currentFieldScript = fe;
			m_currentInputRecords = inputRecords;
			m_iUserID = iUserID;
			object output = Run(fe);
			// A null script result produces no record; otherwise the value is wrapped as a record
			// for the script's output field, marked as piggybacking, not to be saved, and script
			// generated.
			if (output != null)
			{
				GateMessageRecord record = GateMessageRecord.NewRecord(fe.OutMessageField, output);
				record.Piggybacking = true;
				record.SaveFlag = false;
				record.ScriptGenerated = true;
				
				return record;
			}
			return null;
		}

		/// <summary>
		/// Runs field scripts and returns all produced records.
		/// </summary>
		/// <param name="records">Records to use for the field scripts.</param>
		/// <param name="listScripts"> List of field scripts to run.</param>
		/// <returns> All records.</returns>
		public List<GateMessageRecord> Run (IEnumerable<GateMessageRecord> records, IList<MessageFieldDictionaryScript> listScripts, TrackPoint tp, int iUserID)
		{
			List<GateMessageRecord> listOutputRecords = new List<GateMessageRecord>(listScripts.Count);

			if (records == null)
			{
				throw new ArgumentNullException("Input records cannot be null.");
			}
			if (listScripts == null)
			{
				throw new ArgumentNullException("List of scripts cannot be null.");
			}

			if (listScripts.Count > 0)
			{
				// One records wrapper is built and reused for every script in this call; outputs
				// are added in script order and null results are skipped.
				var inputRecords = new GateMessageRecordsExposable(records);

				foreach (MessageFieldDictionaryScript fieldScript in listScripts)
				{
					GateMessageRecord record = Run(inputRecords, fieldScript, tp, iUserID);
					if (record != null)
					{
						listOutputRecords.Add(record);
					}
				}
			}
			
			return listOutputRecords;
		}

		public GateMessage Run(GateMessage message, IList<MessageFieldDictionaryScript> listScripts)
		{
			if(message == null)
			{
				throw new ArgumentNullException("Gate message cannot be null.");
			}
			if(listScripts == null)
			{
				throw new ArgumentNullException("List of scripts cannot be null.");
			}

			// With an empty script list the same message instance comes back unchanged; otherwise
			// the result of MergeRecords is returned.
			GateMessage returnValue = message;
			if(listScripts.Count > 0)
			{
				List<GateMessageRecord> listOutputRecords = Run(message.Records, listScripts, message.TrackPoint, message.UserID);

				returnValue = message.MergeRecords(listOutputRecords);
			}

			return returnValue;
		}

		public IEnumerable<GateMessage> Run(IEnumerable<GateMessage> gateMessages, IList<MessageFieldDictionaryScript> listScripts)
		{
			// Lazy: each message is evaluated only when the caller enumerates it, all on this one
			// evaluator.
			foreach(GateMessage gateMessage in gateMessages)
			{
				yield return Run(gateMessage, listScripts);
			}
		}

		public static List<GateMessage> RunInParallel(List<GateMessage> gateMessages, IList<MessageFieldDictionaryScript> listScripts)
		{
			// Uses three quarters of the cores, rounded up, but never more than 4: 8 cores give
			// ceil(6) = 6, capped to 4; 2 cores give ceil(1.5) = 2; 1 core gives 1.
			int maxThreads = (int)Math.Min (Math.Ceiling (Environment.ProcessorCount * 0.75), 4);
			return RunInParallel(gateMessages, listScripts, maxThreads);
		}
		
		public static List<GateMessage> RunInParallel(List<GateMessage> gateMessages, IList<MessageFieldDictionaryScript> listScripts, int threads)
		{
			Session session = null;
			// The caller's session is captured here so each worker thread can start a round trip
			// on it in OnThreadStart.
			Session.TryGetCurrentSession(out session);
			
			ParallelOptions options = new ParallelOptions{
				MaxThreads = threads,
				OnThreadStart = () => 
				{
					if(session != null) 
					{
						Session.StartSessionRoundTrip (session);
						Privitix.DAO.DAOFactory.StartRoundTrip(Privitix.DAO.DAOFactory.PoolID.Default);
					}
				},
				OnThreadEnd = () => 
				{ 
					Privitix.DAO.DAOFactory.EndRoundTrip(null);
					Session.EndSessionRoundTrip ();
				}
			};
			
			Exception scriptEvalException = null;

			ConcurrentStack<FieldScriptEvaluator>  pool = new ConcurrentStack<FieldScriptEvaluator>();
			var result = Privitix.Parallel.Collections.ConvertAll(gateMessages, (GateMessage message) =>
			{
				try{
					// An evaluator is taken out of the pool for the length of one message, so two
					// threads never share its per-run fields; a null from Pop leads to a new
					// evaluator, and the finally pushes it back for reuse.
					var evaluator = pool.Pop();
					try{
						if(evaluator == null)
							evaluator = new FieldScriptEvaluator();
						return evaluator.Run(message, listScripts);
					}
					finally{
						pool.Push(evaluator);
					}
				}
				catch (Exception ex)
				{
					// The exception is stored so it can be rethrown after ConvertAll returns; if
					// several messages fail, the last one stored is rethrown.
					scriptEvalException = ex;
					throw;
				}
			}, options);
			
			if (scriptEvalException != null) throw scriptEvalException;
			
			return result;
		}

		public static List<MessageFieldDictionaryScript> GetFieldScriptsByUser(int iUserID)
		{
			MessageFieldDictionaryCollection fieldDictionaryList = new MessageFieldDictionaryCollection();
			fieldDictionaryList.LoadByUserID(iUserID);

			// Group the field scripts by output message field, both because we may have multiple field scripts for each
			// output field, and because the field scripts may be repeated across multiple rule sets.
			Dictionary<int, MessageFieldDictionaryScript> outputMessageToFieldScript 
				= new Dictionary<int, MessageFieldDictionaryScript>();
			foreach (MessageFieldDictionary fieldDictionary in fieldDictionaryList)
			{
				foreach (MessageFieldDictionaryScript fieldScript in fieldDictionary.Scripts)
				{
					// The first script for an output field ID wins; later scripts for the same
					// field, including repeats of the same script from other rule sets, are only
					// logged.
					if (!outputMessageToFieldScript.ContainsKey(fieldScript.OutMessageField.ID))
					{
						// Add the script to our dictionary if it isn't already there
						outputMessageToFieldScript[fieldScript.OutMessageField.ID] = fieldScript;
					}
					else
					{
						// Otherwise, log what happened and move on.
						ScriptEvaluator.m_nlog.Info("Same output field is mapped multiple times. UserID={0}, MessageFieldName={1}",
						                            iUserID, fieldScript.OutMessageField.Name);
					}
				}
			}

			return new List<MessageFieldDictionaryScript>(outputMessageToFieldScript.Values);
		}

		[Obsolete("Trackpont was added to newer version, use that instead. It has to be kept not to break plugins")]
		public List<GateMessageRecord> Run (IEnumerable<GateMessageRecord> records, IList<MessageFieldDictionaryScript> listScripts)
		{
			List<GateMessageRecord> listOutputRecords = new List<GateMessageRecord>();

			if (records == null)
			{
				throw new ArgumentNullException("Input records cannot be null.");
			}
			if (listScripts == null)
			{
				throw new ArgumentNullException("List of scripts cannot be null.");
			}

			if (listScripts.Count > 0)
			{
				var inputRecords = new GateMessageRecordsExposable(records);

				foreach (MessageFieldDictionaryScript fieldScript in listScripts)
				{
					// Runs with a new track point built from default Position and Velocity and the
					// current UTC time, and with user ID 0.
					GateMessageRecord record = Run(inputRecords, fieldScript, new TrackPoint(new Position(), new Velocity(), DateTime.UtcNow), 0);
					if (record != null)
					{
						listOutputRecords.Add(record);
					}
				}
			}
			
			return listOutputRecords;
		}
		
		[Obsolete("User id was added to newer version, use that instead. It has to be kept not to break plugins")]
		public List<GateMessageRecord> Run (IEnumerable<GateMessageRecord> records, IList<MessageFieldDictionaryScript> listScripts, TrackPoint tp)
		{
			return Run(records, listScripts, tp, 0);
		}

		public abstract class Extender : ScriptEvaluator.Extender<FieldScriptEvaluator>
		{
			public Extender (FieldScriptEvaluator evaluator) : base(evaluator)
			{
			}

			/// <summary>
			/// These read the evaluator's current-run fields, so they reflect the script being
			/// evaluated, or the last one run.
			/// </summary>
			protected MessageFieldDictionaryScript CurrentFieldScript => Evaluator.m_currentFieldScript;

			protected GateMessageRecordsExposable CurrentInputRecords => Evaluator.m_currentInputRecords;

			protected TrackPoint CurrentTrackPoint => Evaluator.m_currentTrackPoint;
		}

		TrackPoint m_currentTrackPoint = null;
		private MessageFieldDictionaryScript m_currentFieldScript;
		private int m_iUserID = 0;
	}
}
