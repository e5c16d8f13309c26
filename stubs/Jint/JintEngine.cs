// Stands in for the old Jint 0.9 API (JintEngine); hands the work to Jint 2.10.4.
extern alias JintReal;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using Jint.Legacy;
using Jint.Native;
using Completion = JintReal::Jint.Runtime.Completion;
using DeclarationBindingType = JintReal::Jint.DeclarationBindingType;
using Engine = JintReal::Jint.Engine;
using JavaScriptException = JintReal::Jint.Runtime.JavaScriptException;
using NamespaceReference = JintReal::Jint.Runtime.Interop.NamespaceReference;
using Options = JintReal::Jint.Options;
using ParserException = JintReal::Jint.Parser.ParserException;
using PropertyDescriptor = JintReal::Jint.Runtime.Descriptors.PropertyDescriptor;
using RecursionDepthOverflowException = JintReal::Jint.Runtime.RecursionDepthOverflowException;
using StatementInterpreter = JintReal::Jint.Runtime.StatementInterpreter;
using StatementsCountOverflowException = JintReal::Jint.Runtime.StatementsCountOverflowException;
using StrictModeScope = JintReal::Jint.StrictModeScope;

namespace Jint
{
	/// <summary>
	/// One script engine: a global scope that parameters and functions are set into, and that runs
	/// compiled programs. Not thread-safe; one thread uses an engine at a time.
	/// </summary>
	public class JintEngine
	{
		private readonly Engine m_engine;
		private readonly Options m_options;
		private readonly ClrBridge m_bridge;
		private readonly JsGlobal m_global;
		private readonly StatementInterpreter m_statements;
		private readonly PermissionSet m_permissions = new PermissionSet(PermissionState.None);
		private bool m_bSecurityEnabled = true;
		private bool m_bClrAllowed = false;
		private int m_iMaxSteps = 0;

		/// <summary>
		/// The global scope right after creation; RestoreState goes back to it.
		/// </summary>
		private readonly Dictionary<string, PropertyDescriptor> m_dicInitialGlobals = new Dictionary<string, PropertyDescriptor>();

		public JintEngine()
		{
			Options options = null;
			m_bridge = new ClrBridge();
			m_engine = new Engine(o =>
			{
				options = o;
				o.AddObjectConverter(m_bridge);
			});
			m_options = options;
			m_bridge.Engine = m_engine;
			m_statements = new StatementInterpreter(m_engine);
			m_global = new JsGlobal(this);

			foreach (KeyValuePair<string, PropertyDescriptor> kv in m_engine.Global.GetOwnProperties())
			{
				m_dicInitialGlobals[kv.Key] = new PropertyDescriptor(kv.Value);
			}
		}

		/// <summary>
		/// Parses a script. Parse errors throw a JintException. A return statement outside any
		/// function is allowed: its value is what Run returns. The parser always keeps source
		/// positions, so the debug flag changes nothing.
		/// </summary>
		public static Jint.Expressions.Program Compile(string strSource, bool bDebugInformation)
		{
			if (strSource == null)
				throw new ArgumentNullException("strSource");

			JintReal::Jint.Parser.Ast.Program program;
			try
			{
				// Tolerant parsing collects the "Illegal return statement" error instead of
				// throwing it; every other collected error is thrown below.
				program = new JintReal::Jint.Parser.JavaScriptParser().Parse(strSource,
					new JintReal::Jint.Parser.ParserOptions { Tolerant = true });
			}
			catch (ParserException ex)
			{
				throw new JintException(ex.Message, ex);
			}

			if (program.Errors != null)
			{
				foreach (ParserException error in program.Errors)
				{
					// Collected errors carry only the text "Line n: message".
					if (!error.Message.EndsWith(": " + JintReal::Jint.Parser.Messages.IllegalReturn, StringComparison.Ordinal))
						throw new JintException(error.Message, error);
				}
			}

			return new Jint.Expressions.Program(program);
		}

		/// <summary>
		/// The global scope of this engine, used to build script values from .NET code.
		/// </summary>
		public IGlobal Global
		{
			get { return m_global; }
		}

		internal Engine Engine
		{
			get { return m_engine; }
		}

		internal ClrBridge Bridge
		{
			get { return m_bridge; }
		}

		/// <summary>
		/// Runs a compiled program in this engine's global scope. Returns the value of a top-level
		/// return statement as a .NET value (double, string, bool, DateTime, the wrapped .NET
		/// object, or a JsObject/JsArray for other script objects), and null when the script ends
		/// without return. Script errors, a step limit hit and exceptions of called .NET code come
		/// out as JintException (the .NET exception as inner exception).
		/// </summary>
		public object Run(Jint.Expressions.Program program)
		{
			if (program == null)
				throw new ArgumentNullException("program");

			ApplyLocale();
			m_options.MaxStatements(m_iMaxSteps);

			try
			{
				if (m_bSecurityEnabled)
				{
					// Everything the script reaches runs with the granted permissions only. The
					// restriction ends when this method returns. Mono does not enforce it.
					m_permissions.PermitOnly();
				}

				return Execute(program.AstProgram);
			}
			catch (JintException)
			{
				throw;
			}
			catch (StatementsCountOverflowException ex)
			{
				throw new JintException("The script exceeded the maximum of " + m_iMaxSteps + " steps." + Where(), ex);
			}
			catch (RecursionDepthOverflowException ex)
			{
				throw new JintException("The script exceeded the maximum call depth." + Where(), ex);
			}
			catch (JavaScriptException ex)
			{
				string strWhere = ex.Location != null ? " (line " + ex.LineNumber + ", column " + ex.Column + ")" : Where();
				throw new JintException(ErrorText(ex) + strWhere, ex);
			}
			catch (Exception ex)
			{
				throw new JintException(ex.Message + Where(), ex);
			}
		}

		/// <summary>
		/// Sets a global variable to a .NET value. Strings, numbers, booleans and DateTime become
		/// script values; other objects are reachable through their public members.
		/// </summary>
		public void SetParameter(string strName, object value)
		{
			m_engine.Global.Put(strName, m_bridge.ToJs(value), false);
		}

		/// <summary>
		/// Sets a global function that calls the delegate.
		/// </summary>
		public void SetFunction(string strName, Delegate function)
		{
			m_engine.Global.Put(strName, m_bridge.ToJs(function), false);
		}

		/// <summary>
		/// Lets scripts reach .NET types by their full names under "System" (e.g. new
		/// System.Text.StringBuilder()).
		/// </summary>
		public void AllowClr()
		{
			if (!m_bClrAllowed)
			{
				m_options.AllowClr(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray());
				m_bClrAllowed = true;
			}

			if (!m_engine.Global.HasOwnProperty("System"))
			{
				m_engine.Global.FastAddProperty("System", new NamespaceReference(m_engine, "System"), false, false, false);
			}
		}

		/// <summary>
		/// Grants a permission to the scripts this engine runs while security is enabled.
		/// </summary>
		public void AddPermission(IPermission permission)
		{
			m_permissions.AddPermission(permission);
		}

		/// <summary>
		/// Scripts run with the granted permissions only (the default).
		/// </summary>
		public void EnableSecurity()
		{
			m_bSecurityEnabled = true;
		}

		/// <summary>
		/// Scripts run with the permissions of the calling code.
		/// </summary>
		public void DisableSecurity()
		{
			m_bSecurityEnabled = false;
		}

		/// <summary>
		/// Limits the number of statements a run may execute; 0 or less means no limit.
		/// </summary>
		public void SetMaxSteps(int iMaxSteps)
		{
			m_iMaxSteps = iMaxSteps;
		}

		/// <summary>
		/// Starts the step count again from zero. Run itself does not reset it.
		/// </summary>
		public void ResetStepCounter()
		{
			m_engine.ResetStatementsCount();
		}

		/// <summary>
		/// Puts the global scope back as it was when the engine was created: variables, functions
		/// and parameters added since are removed and overwritten built-ins are restored.
		/// </summary>
		internal void RestoreGlobals()
		{
			var global = m_engine.Global;

			foreach (string strName in global.GetOwnProperties().Select(kv => kv.Key).ToList())
			{
				if (!m_dicInitialGlobals.ContainsKey(strName))
					global.RemoveOwnProperty(strName);
			}

			foreach (KeyValuePair<string, PropertyDescriptor> kv in m_dicInitialGlobals)
			{
				PropertyDescriptor current = global.GetOwnProperty(kv.Key);
				if (current == PropertyDescriptor.Undefined || current.Value != kv.Value.Value
					|| current.Get != kv.Value.Get || current.Set != kv.Value.Set)
				{
					global.RemoveOwnProperty(kv.Key);
					global.FastSetProperty(kv.Key, new PropertyDescriptor(kv.Value));
				}
			}
		}

		/// <summary>
		/// What Engine.Execute(Program) does, except that the step count is left alone and the
		/// completion type is kept, so that a top-level return can be told from a normal end.
		/// </summary>
		private object Execute(JintReal::Jint.Parser.Ast.Program program)
		{
			m_engine.ResetCallStack();

			using (new StrictModeScope(program.Strict, false))
			{
				m_engine.DeclarationBindingInstantiation(DeclarationBindingType.GlobalCode,
					program.FunctionDeclarations, program.VariableDeclarations, null, null);

				Completion result = m_statements.ExecuteProgram(program);
				if (result.Type == Completion.Throw)
				{
					throw new JavaScriptException(result.GetValueOrDefault()) { Location = result.Location };
				}

				return result.Type == Completion.Return ? m_bridge.ToClr(result.GetValueOrDefault()) : null;
			}
		}

		/// <summary>
		/// Feeds the time zone and culture of the global's LocaleDelegator to the engine. The
		/// delegator is asked here, before the script runs; a delegator that cannot answer (e.g.
		/// no session on this thread) leaves the machine's zone and culture in place.
		/// </summary>
		private void ApplyLocale()
		{
			LocaleDelegator delegator = m_global.LocaleDelegator;
			TimeZoneInfo timeZone = TimeZoneInfo.Local;
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;

			if (delegator != null)
			{
				try
				{
					timeZone = LocaleTimeZone.FromDelegator(delegator);
				}
				catch (Exception)
				{
				}

				try
				{
					culture = delegator.GetCultureInfo() ?? culture;
				}
				catch (Exception)
				{
				}
			}

			m_options.LocalTimeZone(timeZone);
			m_options.Culture(culture);
		}

		/// <summary>
		/// What the script's String(error) gives, e.g. "TypeError: x is not a function".
		/// </summary>
		private static string ErrorText(JavaScriptException ex)
		{
			try
			{
				if (ex.Error != null)
					return JintReal::Jint.Runtime.TypeConverter.ToString(ex.Error);
			}
			catch (Exception)
			{
			}
			return ex.Message;
		}

		/// <summary>
		/// " (line n)" of the syntax node running when a run failed, or "" when it has no position.
		/// </summary>
		private string Where()
		{
			var node = m_engine.GetLastSyntaxNode();
			return node != null && node.Location != null
				? " (line " + node.Location.Start.Line + ")"
				: "";
		}
	}
}
