/*
 * Keeps one shared registry that maps each handler namespace to a HandlerInfo, and answers lookups
 * against it. The registry is built on first use by loading every type derived from
 * GenericHttpHandler. The static methods forward to that lazily created Container. Each
 * HandlerInfo holds a HandlerReflector for the handler's type plus its version, and makes fresh
 * handler instances through Activator on each request.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;

using Privitix;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Threading;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Net.Http.Rpc
{
	public static class HandlerFactory
	{
		#region Public Static API
		[Obsolete("Use the equivalent method of RpcHandlerFactory instead.")]
		static public GenericHttpHandler CreateInstance(string strNamespace)
		{
			// Each call returns a new handler instance; an unknown namespace raises
			// RpcRuntimeException.
			return GetInstance().CreateInstance(strNamespace);
		}

		static public HandlerInfo GetHandlerInfo(string strNamespace)
		{
			return GetInstance().GetHandlerInfo(strNamespace);
		}

		static public IEnumerable<HandlerInfo> GetHandlerInfo()
		{
			return GetInstance().GetHandlerInfo();
		}
		#endregion
		#region Singleton Code
		static Container m_container = null;
		static object _InstanceLock = new object();
		/// <summary>
		/// Each caller that still sees null builds its own Container (a full type scan) before
		/// taking the lock, but only the first one stored under the lock is kept and the rest are
		/// discarded.
		/// </summary>
		static Container GetInstance()
		{
			if (m_container == null)
			{
				Container container = new Container();
				using (TimedLock.Lock(_InstanceLock, "Singleton"))
				{
					if (m_container == null)
					{
						m_container = container;
					}
				}
			}
			return m_container;
		}
		class Container
		{
			Dictionary<string, HandlerInfo> m_diHandlers = null;

			internal Container()
			{
				try
				{
					if (m_diHandlers == null)
					{
						m_diHandlers = new Dictionary<string, HandlerInfo>();

						TypeCollection types = new TypeCollection();
						types.LoadByBaseType(typeof(GenericHttpHandler));
						foreach (LoadableType type in types)
						{
							try
							{
								// The loaded instance is used only to read Namespace and Version;
								// the registry keeps its type, not the instance.
								GenericHttpHandler handler = TypeManager.Load(type, true) as GenericHttpHandler;
								// Keys use the default case-sensitive comparer, and a later
								// handler with the same Namespace replaces an earlier one.
								if (handler != null)
									m_diHandlers[handler.Namespace] = new HandlerInfo(handler.Namespace, new HandlerReflector(handler.GetType()), handler.Version);
							}
							catch (Exception x)
							{
								// A handler type that fails to load is logged and skipped, so the
								// other handlers still register.
								m_nlog.ErrorException(x.GetType().ToString(), x);
							}
						}
					}
				}
				catch
				{
					// The exception leaves the constructor, so m_container stays null and the next
					// GetInstance call scans again.
					m_diHandlers = null;

					throw;
				}
			}

			internal GenericHttpHandler CreateInstance(string strNamespace)
			{
				if (m_diHandlers.ContainsKey(strNamespace))
				{
					return m_diHandlers[strNamespace].CreateInstance();
				}
				else
				{
					throw new RpcRuntimeException("RpcHandler for Namespace: " + strNamespace + " was not found");
				}
			}

			internal HandlerInfo GetHandlerInfo(string strNamespace)
			{
				if (m_diHandlers.ContainsKey(strNamespace))
				{
					return m_diHandlers[strNamespace];
				}
				else
				{
					throw new RpcRuntimeException("RpcHandler for Namespace: " + strNamespace + " was not found");
				}
			}

			internal IEnumerable<HandlerInfo> GetHandlerInfo()
			{
				// Returns a copy, so callers cannot change the registry through it.
				return new List<HandlerInfo>(m_diHandlers.Values);
			}

		}
		static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		#endregion
	}

	/// <summary>
	/// Information class for an RpcHandler
	/// </summary>
	public sealed class HandlerInfo
	{
		string m_strNamespace;
		HandlerReflector m_classInfo;
		Version m_version;
		internal HandlerInfo(string strNamespace, HandlerReflector classInfo, Version version)
		{
			m_strNamespace	= strNamespace;
			m_classInfo		= classInfo;
			m_version		= version;
		}

		internal GenericHttpHandler CreateInstance()
		{
			// Requires a public parameterless constructor on the handler type; Activator throws
			// otherwise.
			return Activator.CreateInstance(m_classInfo.ReflectingType) as GenericHttpHandler;
		}

		public string Namespace
		{
			get { return m_strNamespace; }
		}

		internal HandlerReflector Reflector
		{
			get { return m_classInfo; }
		}

		public Version Version {
			get { return m_version; }
		}

		public override string ToString()
		{
			return "Namespace: " + m_strNamespace;
		}
	}
}
