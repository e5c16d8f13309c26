// Stand-in for the Jayrock JSON-RPC library, written for this project from its callers; not the original library.
using System;
using System.Collections.Generic;
using System.Reflection;
using Jayrock.JsonRpc;

namespace Jayrock.Services
{
	/// <summary>
	/// The JSON-RPC methods of a service type: its public instance methods marked with
	/// JsonRpcMethodAttribute, by call name. Built once per type.
	/// </summary>
	public sealed class ServiceClass
	{
		private static readonly Dictionary<Type, ServiceClass> m_diClasses = new Dictionary<Type, ServiceClass>();
		private readonly Dictionary<string, MethodInfo> m_diMethods = new Dictionary<string, MethodInfo>(StringComparer.Ordinal);
		private readonly Dictionary<string, MethodInfo> m_diMethodsIgnoreCase = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

		private ServiceClass(Type type)
		{
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				JsonRpcMethodAttribute attribute = (JsonRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(JsonRpcMethodAttribute));
				if (attribute == null)
					continue;
				string strName = string.IsNullOrEmpty(attribute.Name) ? method.Name : attribute.Name;
				// Of overloads under one name the first one found is kept.
				if (!m_diMethods.ContainsKey(strName))
					m_diMethods.Add(strName, method);
				if (!m_diMethodsIgnoreCase.ContainsKey(strName))
					m_diMethodsIgnoreCase.Add(strName, method);
			}
		}

		public static ServiceClass FromType(Type type)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			lock (m_diClasses)
			{
				ServiceClass serviceClass;
				if (!m_diClasses.TryGetValue(type, out serviceClass))
				{
					serviceClass = new ServiceClass(type);
					m_diClasses.Add(type, serviceClass);
				}
				return serviceClass;
			}
		}

		/// <summary>The method called by that name (exact case first, then ignoring case); null if none.</summary>
		public MethodInfo FindMethod(string strName)
		{
			if (strName == null)
				return null;
			MethodInfo method;
			if (m_diMethods.TryGetValue(strName, out method) || m_diMethodsIgnoreCase.TryGetValue(strName, out method))
				return method;
			return null;
		}

		public static bool IsIdempotent(MethodInfo method)
		{
			JsonRpcMethodAttribute attribute = (JsonRpcMethodAttribute)Attribute.GetCustomAttribute(method, typeof(JsonRpcMethodAttribute));
			return attribute != null && attribute.Idempotent;
		}
	}
}
