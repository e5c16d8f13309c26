/*
 * Runs a script container's JavaScript in a Jint engine, using the objects, functions and
 * permissions collected in an Exposition. Subclasses add exposables in Initialize and supply
 * profiling and a step limit. Extenders found by LoadExtenders<T> are stored per evaluator type in
 * a static, lock-guarded dictionary and applied in each new evaluator's Initialize. Run compiles
 * or fetches the program, binds the exposition to the engine, executes it and converts the result
 * to the container's output type. It classifies failures and, in a finally block, restores global
 * state and releases a pooled engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;

using Privitix.DAO;
using Privitix.Profiling;
using Privitix.Reflection;
using Privitix.Scripting;
using Privitix.Threading;

using Jint;
using Jint.Native;

using NLog;

namespace WelmeRel.Online.Scripting
{
    public abstract class ScriptEvaluator 
    {
        protected static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stored per evaluator type; each delegate is an extender's Create method and receives the
        /// new evaluator.
        /// </summary>
        protected delegate void ExtenderCreator(ScriptEvaluator evaluator);

        /// <summary>
        /// Base for plug-in extenders bound to one evaluator type T. An instance built with a null
        /// evaluator only serves as a factory through Create. One built with a real evaluator runs
        /// DoExtendEvaluator at once.
        /// </summary>
        public abstract class Extender<T> : ScriptEvaluatorExtenderBase where T : ScriptEvaluator
        {            
            protected T m_evaluator = null;

            protected abstract void DoExtendEvaluator();

            public abstract void Create(ScriptEvaluator evaluator);

            public Extender(T evaluator)
            {                                
                // LoadExtenders constructs each extender with a single null argument, and this
                // check keeps DoExtendEvaluator from running in that case.
                if(evaluator != null)
                {
                    // m_evaluator must be set before DoExtendEvaluator, because Expose and Permit
                    // below forward to it.
                    m_evaluator = evaluator as T;
                    DoExtendEvaluator();                    
                }
            }

            protected T Evaluator
            {
                get { return m_evaluator; }
            }

            protected JintEngine Engine
            {
                get { return m_evaluator.Engine; }
            }

            protected void Expose(string strAlias, ExposableInitializer paramInitializer)
            {
                m_evaluator.Expose(strAlias, paramInitializer);
            }

            protected void Expose(string strAlias, FunctionInitializer functInitializer)
            {
                m_evaluator.Expose(strAlias, functInitializer);
            }

            protected void Permit(params System.Security.IPermission[] arrPermissions)
            {
                m_evaluator.Permit(arrPermissions);
            }
        }

        /// <summary>
        /// Scans types deriving from ScriptEvaluatorExtenderBase, keeps those assignable to
        /// Extender&lt;T&gt;, and registers each one's Create under typeof(T). Initialize looks up
        /// its exact runtime type, so only evaluators whose type is exactly T pick these up. Each
        /// call appends to the list without a duplicate check.
        /// </summary>
        protected static void LoadExtenders<T>() where T : ScriptEvaluator, new()
        {
            TypeCollection extenders = new TypeCollection();
            extenders.LoadByBaseType(typeof(ScriptEvaluatorExtenderBase));

            foreach (LoadableType loadable in extenders)
            {
                try
                {
                    // A missing assembly skips only that extender, since the empty catch handles
                    // FileNotFoundException; other failures propagate.
                    Assembly assembly = AssemblyLoader.GetAssemblyLoader().Load(loadable.AssemblyName);
                    if (typeof(Extender<T>).IsAssignableFrom(assembly.GetType(loadable.TypeName)))
                    {
                        // Builds a factory instance with one null constructor argument, and only
                        // its Create method is kept.
                        Extender<T> extender = (Extender<T>)assembly.CreateInstance(loadable.TypeName, false, BindingFlags.Default, null, new object[1], null, null);
                        // Writes take the writer lock, while Initialize reads the same dictionary
                        // under the reader lock of this ReaderWriterLock.
                        using (TimedReaderWriterLock.WriterLock(m_rwLockDicExtenderCreators))
                        {                       
                            if (!m_dicExtenderCreators.ContainsKey(typeof(T)))
                            {
                                m_dicExtenderCreators[typeof(T)] = new List<ExtenderCreator>();
                            }

                            m_dicExtenderCreators[typeof(T)].Add(new ExtenderCreator(extender.Create));
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                }
            }
        }

        /// <summary>
        /// Shared by all evaluators and keyed by concrete evaluator type.
        /// </summary>
        protected static Dictionary<Type, List<ExtenderCreator>> m_dicExtenderCreators = new Dictionary<Type, List<ExtenderCreator>>();
        protected static ReaderWriterLock m_rwLockDicExtenderCreators = new ReaderWriterLock();

        protected bool m_bIsTestRun = false;
        protected bool m_bSuppressExceptions = false;
        /// <summary>
        /// Defaults to the pooled engine. UseSharedEngine(false) makes Run use the engine from the
        /// Engine getter instead.
        /// </summary>
        protected bool m_bUseSharedEngine = true;

        /// <summary>
        /// Created lazily by the Engine getter, or replaced with a pooled engine by Run.
        /// </summary>
        protected JintEngine m_engine = null;

        /// <summary>
        /// Stays the default until SetScriptLogger replaces it. It may be set to null, in which
        /// case the exposed log function does nothing.
        /// </summary>
        protected IScriptLogger m_scriptLogger = new EditorScriptLogger();        
        protected Exposition m_exposition = new Exposition();

        protected CompiledScriptCache m_compiledScriptCache = CompiledScriptCache.GetCompiledScriptCache();

        protected IScriptContainer _scriptContainer = null;

        /// <summary>
        /// Initialize runs inside the base constructor, before any subclass constructor body, so
        /// overrides cannot rely on fields that a subclass constructor sets.
        /// </summary>
        protected ScriptEvaluator()
        {
            Initialize();
        }

        protected virtual void Initialize()
        {
            // The initializer is called each time the engine is extended and when editor info is
            // gathered. It yields null unless the current container is an app container not marked
            // as without shared state and the code runs in the service or a test run. Before Run
            // has set a container, it returns null.
            Expose("app", new ExposableInitializer(delegate()
            {
                var app = _scriptContainer as IAppScriptContainer;
                if (app != null && !(app is IAppScriptContainerWithoutSharedState) && (GateApplication.IsService || m_bIsTestRun))
                {
                    return new ScriptAppExposable(app, Engine.Global, m_bIsTestRun);
                }

                return null;

            }));

            // The logger is read when the function is bound in Run, so the one set by
            // SetScriptLogger before the run is used; a null logger yields a no-op.
            Expose("log", new FunctionInitializer(delegate()
            {
                return m_scriptLogger != null
                    ? new Action<object>(m_scriptLogger.log)
                    : new Action<object>(delegate(object o) { });
            }));

            // These permissions are added to the engine on every run by m_ExtendEngine.
            Permit(
                new System.Data.Odbc.OdbcPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Data.SqlClient.SqlClientPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Net.DnsPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Net.SocketPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Security.Permissions.EnvironmentPermission(System.Security.Permissions.PermissionState.Unrestricted),
                new System.Security.Permissions.ReflectionPermission(System.Security.Permissions.PermissionState.Unrestricted)
            );

            List<ExtenderCreator> extenders;
            // Applies each extender registered for this exact runtime type under the reader lock.
            // Each Create receives this evaluator while its constructor is still running.
            using (TimedReaderWriterLock.ReaderLock(m_rwLockDicExtenderCreators))
            {
                if (m_dicExtenderCreators.TryGetValue(this.GetType(), out extenders))
                {
                    foreach (ExtenderCreator creator in extenders)
                    {
                        creator(this);
                    }
                }
            }
        }

        protected JintEngine Engine
        {
            get
            {
                // On first read without an engine, a non-shared one is created from the store; Run
                // replaces it with a pooled engine when sharing is on.
                if (m_engine == null)
                {
                    m_engine = JintEngineStore.GetSingleton().CreateEngine();
                }

                return m_engine;
            }

            set
            {
                m_engine = value;
            }
        }

        protected void Expose(string strAlias, ExposableInitializer paramInitializer)
        {
            m_exposition.Exposables[strAlias] = paramInitializer;
        }

        protected void Expose(string strAlias, FunctionInitializer functInitializer)
        {   
            m_exposition.Functions.Add(strAlias, functInitializer);
        }
        
        protected void Permit(params System.Security.IPermission[] arrPermissions)
        {
            m_exposition.Permissions.AddRange(arrPermissions);
        }

        /// <summary>
        /// Calls each initializer once to learn the runtime types for the editor. Initializers that
        /// return null, such as app without a qualifying container, are left out.
        /// </summary>
        public virtual ExposedItemInfo[] GetEditorInfo(params object[] args)
        {
            List<ExposedItemInfo> itemInfoList = new List<ExposedItemInfo>();

            foreach (KeyValuePair<string, ExposableInitializer> keyValue in m_exposition.Exposables)
            {
                Exposable exposable = keyValue.Value();
                if (exposable != null)
                {
                    itemInfoList.Add(new ExposedItemInfo(keyValue.Key, exposable.GetType()));
                }
            }

            foreach (KeyValuePair<string, FunctionInitializer> keyValue in m_exposition.Functions)
            {
                System.Delegate funcDelegate = keyValue.Value();

                if (funcDelegate != null)
                {
                    itemInfoList.Add(new ExposedItemInfo(funcDelegate.Method));
                }
            }

            return itemInfoList.ToArray();
        }

        public void SuppressExceptions(bool bSuppress)
        {
            m_bSuppressExceptions = bSuppress;
        }

        public void UseSharedEngine(bool bUseSharedEngine)
        {
            m_bUseSharedEngine = bUseSharedEngine;
        }

        public void SetScriptLogger(IScriptLogger scriptLogger)
        {
            m_scriptLogger = scriptLogger;
        }

        public void SetScriptLogger(IScriptLogger[] arrLoggers)
        {
            m_scriptLogger = new MultiScriptLogger(arrLoggers);
        }

        protected object Run(IScriptContainer scriptContainer)
        {
            // A null Script is rejected before anything is set up. The container is stored so that
            // initializers such as app can see it during this run.
            if (scriptContainer.Script == null) throw new InvalidOperationException("Field script cannot be null.");
            _scriptContainer = scriptContainer;

            object ret = null;
            Jint.Expressions.Program program = null;
            bool bIsProfiling = false;

            try
            {
                // Profiling is skipped in test runs, and the flag ensures that m_EndProfiling is
                // only called after m_StartProfiling returned.
                if (!m_bIsTestRun)
                {
                    m_StartProfiling();
                    bIsProfiling = true;
                }

                // There are three compile paths. The shared-engine path takes a pooled engine and
                // uses the compiled-script cache. A normal run on a private engine still uses the
                // cache. A test run on a private engine compiles fresh and reports parse errors as
                // a JintException carrying the parser message.
                if (m_bUseSharedEngine)
                {
                    Engine = JintEngineStore.GetSingleton().AcquireSharedEngine();
                    program = m_compiledScriptCache.CompileThroughCache(scriptContainer.Script);
                }
                else if(!m_bIsTestRun)
                {
                    program = m_compiledScriptCache.CompileThroughCache(scriptContainer.Script);
                }
                else
                {
                    try
                    {
                        program = JintEngine.Compile(scriptContainer.Script, false);
                    }
                    catch (Exception ex)
                    {
                        throw new JintException("An unexpected error occured while parsing the script. " + ex.Message, ex);
                    }
                }

                // The step limit and counter are reset on every run, so each run gets the
                // subclass's full budget regardless of earlier use of the engine.
                Engine.SetMaxSteps(m_GetMaxSteps());
                Engine.ResetStepCounter();
                Engine.Global.LocaleDelegator = this.GetLocaleDelegator();

                // Binding happens after the locale delegator is set and before AllowClr and Run.
                // Each initializer is called afresh, so exposed objects are new for every run.
                m_ExtendEngine();                
                Engine.AllowClr();
           
                ret = Engine.Run(program);
                // A non-null result is converted to OutputType unless that is void, e.g. a double
                // 3.0 with OutputType Int32 becomes 3. A failed conversion becomes an
                // InvalidCastException naming the value and both types.
                if(ret != null && scriptContainer.OutputType != typeof(void))
                {
                    try
                    {
                        ret = Convert.ChangeType(ret, scriptContainer.OutputType);
                    }
                    catch (Exception)
                    {
                        throw new InvalidCastException(string.Format("Cannot convert '{0}' from {1} type to {2} type.", ret.ToString(), ret.GetType().FullName, scriptContainer.OutputType.FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                Exception inner;

                // Connection, block and lock-timeout exceptions anywhere in the inner chain are
                // rethrown as themselves. Any other failure is reported to the profiler and,
                // unless suppressed, wrapped in a ScriptingException naming the script kind and
                // container.
                if (IsStateFatalException(ex, out inner))
                {
                    // The "g" format writes the enum key as its name, or as its number when no
                    // name matches.
                    string msg = "Could not evaluate " + scriptContainer.ScriptEditorContextKey.Key.ToString("g") +
                        " script in {0}. ";

                    ProfilerManager.ProfileError(String.Format(msg,
                        scriptContainer.FriendlyName) + ex.Message);

                    // With suppression on, the error is only profiled and Run returns ret as it
                    // stood. That is null if the failure came before Engine.Run returned, and
                    // otherwise the unconverted result.
                    if (!m_bSuppressExceptions)
                    {
                        throw new ScriptingException(String.Format(msg, scriptContainer.FriendlyName) +
                            ex.Message, ex);
                    }
                }
                else
                {
                    // When the outer exception is itself the matched one, a bare throw keeps its
                    // stack trace; otherwise the outer one is logged and the matched inner one is
                    // thrown.
                    if (ex == inner)
                    {
                        throw;
                    }
                    else
                    {
                        m_nlog.ErrorException("Scripting performance exception", ex);
                        throw inner;
                    }
                }
            }
            finally
            {
                // Outside test runs, an app container has UpdateAndUnlock called for its app id
                // whether the script succeeded or failed.
                var appContainer = _scriptContainer as IAppScriptContainer;

                if (appContainer != null && !m_bIsTestRun)
                {                    
                    ScriptApp.Sync.UpdateAndUnlock(appContainer.ScriptAppID);
                }

                // Restores the global state first, then re-enables security on a pooled engine
                // before releasing it back to the store.
                if (Engine != null)
                {
                    Engine.Global.RestoreState();

                    if (m_bUseSharedEngine && !m_bIsTestRun)
                    {
                        Engine.EnableSecurity();
                        JintEngineStore.GetSingleton().ReleaseSharedEngine(Engine);
                    }
                }

                if (bIsProfiling)
                {
                    m_EndProfiling();
                }
            }

            return ret;
        }

        /// <summary>
        /// Walks the exception and its InnerException chain. The first connection, block or
        /// lock-timeout exception found is returned in inner, together with false. For example, a
        /// ScriptingException wrapping a LockTimeoutException gives false with the timeout as
        /// inner. No match gives true and a null inner.
        /// </summary>
        private static bool IsStateFatalException(Exception ex, out Exception inner)
        {
            Exception curr = ex;

            do
            {
                if (curr is ConnectionException ||
                    curr is BlockException ||
                    curr is Privitix.Threading.LockTimeoutException)
                {
                    inner = curr;
                    return false;
                }

                curr = curr.InnerException;

            }
            while (curr != null);

            inner = null;
            return true;
        }

        /// <summary>
        /// Supplies the locale delegator set on the engine global in each Run; the default is a
        /// SessionLocaleDelegator.
        /// </summary>
        protected virtual Jint.Native.LocaleDelegator GetLocaleDelegator()
        {
            return new SessionLocaleDelegator();
        }

        /// <summary>
        /// Pushes the whole exposition into the current engine: parameters first, then functions,
        /// then permissions.
        /// </summary>
        private void m_ExtendEngine()
        {
            foreach (KeyValuePair<string, ExposableInitializer> keyValue in m_exposition.Exposables)
            {
                Engine.SetParameter(keyValue.Key, keyValue.Value());
            }

            foreach (KeyValuePair<string, FunctionInitializer> keyValue in m_exposition.Functions)
            {
                Engine.SetFunction(keyValue.Key, keyValue.Value());
            }

            foreach (System.Security.IPermission permission in m_exposition.Permissions)
            {
                Engine.AddPermission(permission);
            }
        }

        /// <summary>
        /// Called at the start of every non-test run, and paired with m_EndProfiling in the finally
        /// block.
        /// </summary>
        protected abstract void m_StartProfiling();

        protected abstract void m_EndProfiling();

        /// <summary>
        /// The step limit applied to the engine at the start of each Run.
        /// </summary>
        protected abstract int m_GetMaxSteps();
    }
}
