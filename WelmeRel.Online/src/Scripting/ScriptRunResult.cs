/*
 * Serializable results of a script run. The base class records success, the editor logger's text
 * and the messages of an exception. Subclasses add a string value and null/undefined flag, an
 * event value with state and distance, or generated link records and items. The logger-only
 * constructors mark success, while those taking an exception leave Success false. A Jint
 * LocaleDelegator then takes its time zone and culture from the current session's locale, falling
 * back to Jint's defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Privitix;
using Privitix.Serialization;



namespace WelmeRel.Online.Scripting
{

	[Serialize]
	public abstract class ScriptRunResult
	{
		/// <summary>
		/// Defaults to false, so only the logger-only constructor yields true; the exception
		/// constructor leaves it false even when ex is null, in which case ErrorMessage is "".
		/// </summary>
		private bool m_bSuccess = false;
		private EditorScriptLogger m_logger = null;
		private Exception m_exception = null;

		public ScriptRunResult(EditorScriptLogger logger)
		{
			m_bSuccess = true;
			m_logger = logger;
		}


		public ScriptRunResult( EditorScriptLogger logger, Exception ex)
		{
			m_logger = logger;
			m_exception = ex;
		}

		[Serialize]
		public bool Success{get{return m_bSuccess;}}

		[Serialize]
		public string LogOutput{get{return m_logger.TextLog;}}

		[Serialize]
		public string ErrorMessage{get{return m_exception == null ? "" : m_getMessages(m_exception);}}

		/// <summary>
		/// Gives the moment the property is read, not when the run happened, formatted with the
		/// thread's current culture.
		/// </summary>
		[Serialize]
		public string Timestamp{get{return DateTime.Now.ToString();}}

		public SerializationWrapper Serialize()
		{
			return new SerializationWrapper(this,"data");
		}

		string m_getMessages(Exception ex)
		{
			StringBuilder strb = new StringBuilder();

			for (Exception e = ex; e != null; e=e.InnerException)
			{ 
				// skip ScriptingException, its just wrapping around the other
				if (e.InnerException != null && e.GetType() == typeof(ScriptingException))
					continue;

				// Substring test, not equality: a message already contained in the text so far is
				// dropped. For example, outer "bad value x" and then inner "bad value" yield just
				// "bad value x". A ScriptingException with no inner exception ends the chain and
				// is kept.
				if (!strb.ToString().Contains(e.Message))
				{
					if (strb.Length > 0)
						strb.Append(" | ");

					strb.Append(e.Message);
				}
			}

			return strb.ToString();
		}
	}

	[Serialize]
	public abstract class ScriptRunResultWithValue : ScriptRunResult
	{
		private string m_strValue = "";
		public ScriptRunResultWithValue( EditorScriptLogger logger, string strValue):base(logger)
		{
			m_strValue = strValue;
		}

		public ScriptRunResultWithValue( EditorScriptLogger logger, string strValue, Exception ex):base(logger,ex)
		{
			m_strValue = strValue;
		}

		[Serialize]
		public string Value{get{return m_strValue;}}
	}

	[Serialize]
	public class FieldScriptRunResult : ScriptRunResultWithValue
	{
		private bool m_bIsNullOrUndefined = false;

		/// <summary>
		/// params lets callers pass zero or more values. Only the first is kept, and passing none
		/// gives an empty Value.
		/// </summary>
		public FieldScriptRunResult( EditorScriptLogger logger,bool bIsNullOrUndefined, params string[] strValue):base(logger, strValue.Length > 0 ? strValue[0] : "")
		{
			m_bIsNullOrUndefined = bIsNullOrUndefined;
		}

		public FieldScriptRunResult( EditorScriptLogger logger, Exception ex):base(logger,"",ex)
		{
		}

		[Serialize]
		public bool IsNullOrUndefined{get{return m_bIsNullOrUndefined;}}
	}

	[Serialize]
	public class EventScriptRunResult : ScriptRunResultWithValue
	{
		private string m_strState = "";
		private double m_distance;
		/// <summary>
		/// The boolean outcome is stored as its string form, "True" or "False", in Value.
		/// </summary>
		public EventScriptRunResult( EditorScriptLogger logger,bool bValue, string strState, double dDistance):base(logger,bValue.ToString())
		{
			m_strState = strState;
			m_distance = dDistance;
		}

		/// <summary>
		/// The error form keeps the state and distance alongside an empty Value.
		/// </summary>
		public EventScriptRunResult( EditorScriptLogger logger, Exception ex, string strState, double dDistance):base(logger,"",ex)
		{
			m_strState = strState;
			m_distance = dDistance;
		}

		[Serialize]
		public string State{get{return m_strState;}}
		[Serialize]
		public double Distance{get{return m_distance;}}
	}

	[Serialize]
	public class LinkScriptRunResult : ScriptRunResult
	{
		private List<WelmeRel.Online.Link.LinkRecord> m_listAttRecords;
		private List<Privitix.Link.LinkItem> m_listLinkItems;
		public LinkScriptRunResult( EditorScriptLogger logger,
			List<WelmeRel.Online.Link.LinkRecord> listAttRecords, List<Privitix.Link.LinkItem> listLinkItems):base(logger)
		{
			m_listAttRecords = listAttRecords;
			m_listLinkItems = listLinkItems;
		}

		public LinkScriptRunResult( EditorScriptLogger logger, Exception ex,
			List<WelmeRel.Online.Link.LinkRecord> listAttRecords, List<Privitix.Link.LinkItem> listLinkItems):base(logger,ex)
		{
			m_listAttRecords = listAttRecords;
			m_listLinkItems = listLinkItems;
		}

		[Serialize]
		public List<WelmeRel.Online.Link.LinkRecord> GeneratedRecords{get
		{
			// sort by action

			m_listAttRecords.Sort(
				delegate(WelmeRel.Online.Link.LinkRecord a,WelmeRel.Online.Link.LinkRecord b)
				{
					// Sorts the stored list in place on every read, ordering by each record's
					// Action, so the list passed to the constructor is reordered too. List.Sort is
					// not stable, so records with an equal Action may change relative order.
					return a.Action.CompareTo(b.Action);
				}
				);

			return m_listAttRecords;
		}}
		[Serialize]
		public List<Privitix.Link.LinkItem> GeneratedLinkItems{get{return m_listLinkItems;}}
	}

    public class SessionLocaleDelegator: Jint.Native.LocaleDelegator
    {
        private Privitix.Localization.Locale m_locale = null;
        /// <summary>
        /// Read from Session.CurrentSession on first use and then cached. One delegator therefore
        /// keeps the locale of the session active when it was first asked, even if used later under
        /// another session.
        /// </summary>
        protected virtual Privitix.Localization.Locale Locale
        {
            get
            {
                if (m_locale == null)
                {
                    m_locale = Privitix.Directory.Session.CurrentSession.Locale;
                }

                return m_locale;
            }
        }

        public override DateTime ConvertToLocalTime(DateTime dt)
        {
            if (Locale.TimeZone != null)
                return Locale.TimeZone.ToLocalTime(dt);
            else
                return base.ConvertToLocalTime(dt);
        }

        public override DateTime ConvertToUniversalTime(DateTime dt)
        {
            if (Locale.TimeZone != null)
                return Locale.TimeZone.ToUniversalTime(dt);
            else
                return base.ConvertToUniversalTime(dt);
        }

        public override double GetUTCOffsetInSeconds(DateTime dt)
        {
            if (Locale.TimeZone != null)
                return Locale.TimeZone.GetUTCOffset(dt);
            else
                return base.GetUTCOffsetInSeconds(dt);
        }

        public override System.Globalization.CultureInfo GetCultureInfo()
        {
            // A locale without a CultureInfo falls back to the base delegator's culture, as the
            // three time methods above do for a missing TimeZone.
            if (Locale.CultureInfo != null)
                return Locale.CultureInfo;
            else
                return base.GetCultureInfo();
        }
    }
}
