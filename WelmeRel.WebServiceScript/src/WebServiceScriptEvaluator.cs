/*
 * Runs one web service script with request, response, authentication and service objects exposed
 * to the script engine. Run stores the bag, request and auth in instance fields and creates a
 * fresh response before the base evaluator executes the script; the delegates registered in
 * Initialize read those fields when they are invoked, so the fields must be set first. Afterwards
 * CurrentResponse returns what the script built. GetEditorInfo fills the same fields with
 * placeholders for the editor, and the nested Extender gives subclasses read access to that state.
 */
using System;
using System.Collections.Generic;
using Privitix.Scripting;
using WelmeRel.Online.Scripting;
using System.Reflection;
using Privitix.Profiling;
using Privitix.Directory;
using System.Net;
using System.Security.Permissions;
using System.Security;
using WelmeRel.WebServiceScript.ServiceFacade;

namespace WelmeRel.WebServiceScript
{
	/// <summary>
	/// Script evaluator that handles evaluation of Web Service scripts.
	/// </summary>
	public class WebServiceScriptEvaluator : ScriptEvaluator
	{
		#region Members
        private WebServiceScriptBag m_serviceScriptBag = null;
        private HttpListenerRequestExposable m_requestExposable = null;
        private HttpListenerResponseExposable m_responseExposable = null;
        private WebServiceScriptAuth m_auth = null;

		/// <summary>
		/// Step limit shared by every instance: 200 unless the site setting
		/// WebServiceScriptMaxSteps overrides it.
		/// </summary>
		protected static readonly int MAX_STEPS;

		static WebServiceScriptEvaluator()
        {
			MAX_STEPS = 200;

			// Any failure reading the site settings, including a stored value that is not a boxed
			// int, leaves the default of 200 in place.
			try
			{
				SiteSettings siteSettings = SettingsManager.GetSiteSettings();
				object settingsMaxSteps = siteSettings.GetValue("WebServiceScriptMaxSteps");
				if (settingsMaxSteps != null)
				{
					MAX_STEPS = (int)settingsMaxSteps;
				}
			}
			catch (Exception) { }

			m_nlog.Info("WebServcieScriptMaxSteps: {0}", MAX_STEPS);

			// Being in the static constructor, extender loading runs once per AppDomain, after
			// MAX_STEPS is set.
			LoadExtenders<WebServiceScriptEvaluator>();
        }
		#endregion

		#region Overrides

		protected override void Initialize()
		{
            // Web service script specific.
            Expose("xml",       delegate() { return new XmlFunctionsExposable(); });
            // Request, response and auth are read from the fields when the delegate runs, so they
            // reflect whatever Run or GetEditorInfo last stored.
            Expose("request",   delegate() { return m_requestExposable; });
            Expose("response",  delegate() { return m_responseExposable; });
            Expose("auth",      delegate() { return this.m_auth; });
            // These service objects are scoped to the bag's application id, so m_serviceScriptBag
            // must already be set when the delegate is invoked.
            Expose("directory", delegate() { return new DirectoryServiceExposable(m_serviceScriptBag.ApplicationID, Engine.Global); });
            Expose("customFields", delegate() { return new CustomFieldsServiceExposable(m_serviceScriptBag.ApplicationID, Engine.Global); });
			Expose("JSON",      delegate() { return new JSONExposable(Engine.Global); });
            Expose("tags",      delegate() { return new TagServiceExposable(m_serviceScriptBag.ApplicationID, Engine.Global);  });
            Expose("geo",       delegate() { return new GeoServiceExposable(m_serviceScriptBag.ApplicationID, Engine.Global);  });
			Expose("http",      delegate() { return new HttpExposable(); });
			Expose("geofence",  delegate() { return new GeofenceCacheExposable(Engine.Global, m_serviceScriptBag.ApplicationID, true);  });

			// Passes unrestricted web, DNS and socket permissions plus the infrastructure security
			// flag to Permit.
			Permit(
				new WebPermission(PermissionState.Unrestricted),
				new DnsPermission(PermissionState.Unrestricted),
				new SocketPermission(PermissionState.Unrestricted),
				new SecurityPermission(
					SecurityPermissionFlag.Infrastructure
				));

			base.Initialize();
		}

		protected override int m_GetMaxSteps()
		{
			return MAX_STEPS;
		}

		protected override void m_StartProfiling()
		{
			ProfilerManager.Profile("WebServiceScript", this.m_serviceScriptBag.FriendlyName);
		}

		protected override void m_EndProfiling()
		{
			ProfilerManager.EndProfile("WebServiceScript");
		}

        #endregion

        #region Properties

        /// <summary>
        /// The response produced by the last script run.
        /// </summary>
        public HttpListenerResponseExposable CurrentResponse
        {
            get { return m_responseExposable; }
        }
        #endregion


        /// <summary>
        /// Points the evaluator at a placeholder bag with id 0 and an empty script in the current
        /// session's application, an empty request and an auth override for the current session,
        /// then appends the base evaluator's items after the useCurrentSession option. This
        /// replaces any state left by an earlier Run.
        /// </summary>
        public override ExposedItemInfo[] GetEditorInfo(params object[] args)
        {
            List<ExposedItemInfo> returnInfo = new List<ExposedItemInfo>();

            returnInfo.Add(new ExposedItemInfo(typeof(WebServiceScriptEditorOptions).GetProperty("useCurrentSession")));

            m_requestExposable = new HttpListenerRequestExposable("", "");
            m_responseExposable = new HttpListenerResponseExposable();
            this.m_auth = new WebServiceScriptAuthOverride(Privitix.Directory.Session.CurrentSession);
            m_serviceScriptBag = new WebServiceScriptBag(0, "testservice", Privitix.Directory.Session.CurrentSession.ApplicationID,"",true,0);
            _scriptContainer = m_serviceScriptBag;
            returnInfo.AddRange(base.GetEditorInfo(args));

            return returnInfo.ToArray();
        }

        /// <summary>
        /// Runs the script with the given request and authentication.
        /// </summary>
        /// <param name="scriptBag"></param>
        /// <param name="requestExposable"></param>
        /// <param name="auth"></param>
        public void Run(WebServiceScriptBag scriptBag, HttpListenerRequestExposable requestExposable, WebServiceScriptAuth auth)
        {
			// All three arguments are required because the exposed delegates and profiling read
			// them.
			if(scriptBag == null) throw new ArgumentNullException("scriptBag");
			if(requestExposable == null) throw new ArgumentNullException("requestExposable");
			if(auth == null) throw new ArgumentNullException("auth");

            this._scriptContainer = scriptBag;
			m_serviceScriptBag = scriptBag;
            m_requestExposable = requestExposable;
            this.m_auth = auth;
            // A new response per run, so CurrentResponse never carries headers or body from a
            // previous run.
            m_responseExposable = new HttpListenerResponseExposable();

			// The caller's session, if any, is ended before the script runs and restarted in the
			// finally block, so the caller gets it back even when the script throws.
			Session lastSession = null;
			try
			{
				if (Session.TryGetCurrentSession(out lastSession))
				{
					Session.EndSessionRoundTrip();
				}

				base.Run(m_serviceScriptBag);
			}
			finally
			{
				// Runs on success and failure alike: the round trip open at this point is ended
				// before the saved session is restored.
				Privitix.Directory.Session.EndSessionRoundTrip();
				if (lastSession != null)
				{
					Session.StartSessionRoundTrip(lastSession);
				}
			}
        }

        /// <summary>
        /// Runs the script as a test run.
        /// </summary>
        public void TestRun(WebServiceScriptBag scriptBag, HttpListenerRequestExposable requestExposable, WebServiceScriptAuth auth)
        {
            // Sets the base class's test flag, then follows the normal Run path.
            m_bIsTestRun = true;
            this.Run(scriptBag, requestExposable, auth);
        }

        /// <summary>
        /// Base for evaluator extenders; its protected properties return the bag, request, response
        /// and auth currently stored in the extended evaluator.
        /// </summary>
        public abstract class Extender : ScriptEvaluator.Extender<WebServiceScriptEvaluator>
		{
			public Extender(WebServiceScriptEvaluator evaluator)
				: base(evaluator)
			{ }

            protected WebServiceScriptBag ServiceScriptBag
            {
                get { return Evaluator.m_serviceScriptBag; }
            }

            protected HttpListenerRequestExposable RequestExposable
            {
                get { return Evaluator.m_requestExposable; }
            }            
            
            protected HttpListenerResponseExposable ResponseExposable
            {
                get { return Evaluator.m_responseExposable; }
            }

            protected WebServiceScriptAuth Auth
            {
                get { return Evaluator.m_auth; }
            }
		}
	}
}
