/*
 * Holds a read-only snapshot of a queued command's progress: step counts, step description, state,
 * command name, error text, custom state, queue item id and last activity time. A bag is filled
 * either directly through the internal constructors or by parsing a GenericCmd named
 * "_CmdQueueStatus", whose sentences are read one at a time and matched by FRVAL name. The
 * properties marked [Serialize] expose the fields for serialization, and IsEmpty reports whether a
 * state was set.
 */
using Privitix.Json.Rpc;
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.Serialization;

namespace WelmeRel.Directory.Service
{
	/// <summary>
	/// Shows the queue status impormation as a 
	/// serializeble strcture.
	/// </summary>
	[Serialize]
	public struct CommandQueueStatusBag
	{
		int m_iTotalSteps;
		int m_iCurrentStep;
		int m_iQueueItemId;
		String m_strStepDescription;
		String m_strState;
		String m_strCmdName;
		String m_strErrorDesc;
		String m_strCustomState;
		DateTime m_dtLastActivity;


		/// <summary>
		/// Passes a null custom state to the next constructor, so the queue item id ends up 0.
		/// </summary>
		internal CommandQueueStatusBag(String strCmdName, String strStepDescription, String strState, String strErrorDesc, int iTotalStep, int iCurrentStep, DateTime dtLastActivity)
			: this(strCmdName, strStepDescription, strState, strErrorDesc, iTotalStep, iCurrentStep, dtLastActivity, null)
        {
        }

		internal CommandQueueStatusBag(String strCmdName, String strStepDescription, String strState, String strErrorDesc, int iTotalStep, int iCurrentStep, DateTime dtLastActivity, String strCustomState)
        {
			this.m_strCmdName = strCmdName;
            this.m_strStepDescription = strStepDescription;
            this.m_strState = strState;
            this.m_iTotalSteps = iTotalStep;
            this.m_iCurrentStep = iCurrentStep;
            this.m_dtLastActivity = dtLastActivity;
			this.m_strErrorDesc = strErrorDesc;
			this.m_strCustomState = strCustomState;
			// A struct constructor must assign every field before it returns, so the id that this
			// overload does not take is set to 0.
			this.m_iQueueItemId = 0;
        }

		internal CommandQueueStatusBag(String strCmdName, String strStepDescription, String strState, String strErrorDesc, int iTotalStep, int iCurrentStep, DateTime dtLastActivity, String strCustomState, int iQueueItemId)
		{
			this.m_strCmdName = strCmdName;
			this.m_strStepDescription = strStepDescription;
			this.m_strState = strState;
			this.m_iTotalSteps = iTotalStep;
			this.m_iCurrentStep = iCurrentStep;
			this.m_dtLastActivity = dtLastActivity;
			this.m_strErrorDesc = strErrorDesc;
			this.m_strCustomState = strCustomState;
			this.m_iQueueItemId = iQueueItemId;
		}
		/// <summary>
		/// Every field first gets an empty string, 0 or DateTime.MinValue. A name missing from the
		/// command keeps that default, so IsEmpty stays true unless a STATUS value arrives.
		/// </summary>
		public CommandQueueStatusBag(GenericCmd cmdRet)
		{
			// The check is ordinal and case-sensitive, unlike the name matching below.
			if (cmdRet.Command != "_CmdQueueStatus")
			{
				throw new ArgumentException(string.Format("CommandQueueStatusBag cannot be constructed from command: '{0}'. Require command:'_CmdQueueStatus'", cmdRet.Command));
			}
            m_iTotalSteps = 0;
            m_iCurrentStep = 0;
            m_strStepDescription = String.Empty;
            m_strState = String.Empty;
			m_strCmdName = String.Empty;
			m_strErrorDesc = String.Empty;
			m_dtLastActivity = DateTime.MinValue;
			m_strCustomState = String.Empty;
			m_iQueueItemId = 0;
			Sentence s;
			int i = 0;
			FRVAL frVal = null;

			// Calls ToSentence with 0, 1, 2 and so on until it returns null. Sentences that are
			// not FRVAL are skipped.
			while ((s = cmdRet.ToSentence(i++)) != null)
			{
				if (FRVAL.IsFRVAL(s))
				{
                    frVal = new FRVAL(s);

                    // Names are matched after upper-casing, so "StepMax" and "STEPMAX" both hit
                    // the same case. Unknown names are ignored, and a repeated name overwrites the
                    // earlier value, so the last one wins.
                    switch (frVal.Name.ToUpper())
                    {
                        case "STEPCURRENT":
                            // int.Parse throws on a value that is not an integer or does not fit
                            // in an int. The exception leaves the constructor, so no bag is built.
                            m_iCurrentStep = int.Parse(frVal.Value);
                            break;
                        case "STEPMAX":
                            m_iTotalSteps = int.Parse(frVal.Value);
                            break;
                        case "STEPDESC":
                            m_strStepDescription = frVal.Value;
                            break;
                        case "ACTIVITY":
                            // The invariant culture makes the result independent of the server's
                            // regional settings. A value it cannot read throws, as the integer
                            // fields do.
                            m_dtLastActivity = DateTime.Parse(frVal.Value, CultureInfo.InvariantCulture);
                            break;
                        case "STATUS":
                            m_strState = frVal.Value;
                            break;
                        case "COMMAND":
							m_strCmdName = frVal.Value;
                            break;
                        case "ERRORDESC":
							m_strErrorDesc = frVal.Value;
                            break;
						case "CUSTOMSTATE":
							m_strCustomState = frVal.Value;
							break;
						case "QUEUEITEMID":
							m_iQueueItemId = int.Parse(frVal.Value);
							break;
                    }
				}
			}
		}

		[Serialize]
		public int QueueItemId
		{
			get
			{
				return m_iQueueItemId;
			}
		}

		[Serialize]
		public int TotalSteps
		{
			get
			{
				return m_iTotalSteps;
			}
		}
		[Serialize]
		public int CurrentStep
		{
			get
			{
				return m_iCurrentStep;
			}
		}
		[Serialize]
		public String StepDescription
		{
			get
			{
				return m_strStepDescription;
			}
		}
		[Serialize]
		public String State
		{
			get
			{
				return m_strState;
			}
		}
		[Serialize]
		public String CommandName
		{
			get
			{
				return m_strCmdName;
			}
		}
		[Serialize]
		public String ErrorDescription
		{
			get
			{
				return m_strErrorDesc;
			}
		}
		[Serialize]
		public DateTime LastActivity
		{
			get
			{
				return m_dtLastActivity;
			}
		}
		[Serialize]
		public bool IsEmpty
		{
			get
			{
				// Only an exact empty string counts. default(CommandQueueStatusBag) has a null
				// state and reports false, while a parsed command without STATUS reports true.
				return m_strState == String.Empty;
			}
		}

		[Serialize]
		public String CustomState
		{
			get
			{
				return m_strCustomState;
			}
		}
	}
}
