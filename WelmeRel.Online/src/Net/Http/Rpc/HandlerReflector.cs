/*
 * Reflects one handler type once and caches what dispatch and proxy generation need. For every
 * public instance method marked JsonRpcMethodAttribute, it stores an RpcMethod keyed by method
 * name, holding the round-trip flag and the migration data. It also records a class-level
 * migration flag and validation type descriptions for the types listed in TypeInformationAttribute
 * on the class. RpcMethod maps named or positional argument values onto the method's parameters
 * before invoking it. Because keys are method names, only one overload per name survives.
 */
using Privitix.Json.Rpc;
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Validation.Framework;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Helper class for reflecting and managing RpcHandler information using reflection.
	/// </summary>
	internal class HandlerReflector
	{
		/// <summary>
		/// All attribute lookups below pass inherit=false, so an attribute declared on a base
		/// method is not seen on an override.
		/// </summary>
		private static Type RPC_METHOD_TYPE = typeof (JsonRpcMethodAttribute);
		private static Type ROUND_TRIP_ATTRIBUTE_TYPE = typeof (RoundTripAttribute);
		private static Type MIGRATED_SERVICE_ATTRIBUTE_TYPE = typeof (MigratedServiceAttribute);

		#region RpcMethod
		internal class RpcMethod
		{
			private MethodInfo m_method;
			private bool m_bApplyRoundTripAttribute;
			private bool m_bMigratedService;
			private string m_strDeprecatedNamespace;

			public RpcMethod(MethodInfo method, bool bApplyRoundTripAttribute, bool bMigratedService, string deprecatedNamespace)
			{
				m_method = method;
				m_bApplyRoundTripAttribute = bApplyRoundTripAttribute;
				m_bMigratedService = bMigratedService;
				m_strDeprecatedNamespace = deprecatedNamespace;
			}
			/// <summary>
			/// Exceptions thrown by the target method arrive wrapped in TargetInvocationException,
			/// as MethodInfo.Invoke does.
			/// </summary>
			public object Invoke(object instance, object[] paramValues, string[] paramNames)
			{
				object[] vals = mapParams(paramNames, paramValues);
				return m_method.Invoke(instance, vals);
			}

			private object[] mapParams(string[] name, object[] values)
			{
				System.Reflection.ParameterInfo[] paramInfo = GetParameters();
				// Slots left null for value-type parameters reach the method as that type's
				// default value, for example 0 for an int.
				object[] rt = new object[paramInfo.Length];
				for (int counter = 0; counter < paramInfo.Length; ++counter)
				{
					System.Reflection.ParameterInfo param = paramInfo[counter];
					// Named arguments are matched by parameter name, ignoring case; positional ones
					// (no names) by position. A parameter with no matching name or position gets
					// null, and extra names are ignored. For example, names {"B","a"} with values
					// {2,1} for a method (a, b) give {1,2}.
					int index = name == null ? (counter < values.Length ? counter : -1) : Array.FindIndex(name, _name => (string.Compare(_name, param.Name, StringComparison.InvariantCultureIgnoreCase) == 0));
					if (index > -1)
					{
						rt[counter] = values[index];
					}
				}
				return rt;
			}
			public System.Reflection.ParameterInfo[] GetParameters()
			{
				return m_method.GetParameters();
			}

			public string Name
			{
				get { return m_method.Name; }
			}

			/// <summary>
			/// True when the method has no RoundTripAttribute, or when its first one has Restricted
			/// set.
			/// </summary>
			public bool ApplyRoundTripMethod
			{
				get
				{
					return m_bApplyRoundTripAttribute;
				}
			}

			public bool MigratedService
			{
				get
				{
					return m_bMigratedService;
				}
			}

			public string DeprecatedNamespace
			{
				get
				{
					return m_strDeprecatedNamespace;
				}
			}

			public override string ToString()
			{
				return Name;
			}
		}
		#endregion

		private Type m_type;
		private bool m_migratedService;
		private Dictionary<string, RpcMethod> m_diMethods = new Dictionary<string, RpcMethod>();
		private Type[] m_arrMetaTypes = null; //Array of all types that has been declared with TypeInformationAttribute. Only used for information.
		private Dictionary<Type, List<TypeDescription>> m_diValidationMetaData = new Dictionary<Type, List<TypeDescription>>();

		public HandlerReflector(Type type)
		{
			m_type = type;
			//Extract and create an RpcMethod
			foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				if (method.GetCustomAttributes(RPC_METHOD_TYPE, false).Length != 0)
				{
					bool bRoundTripMethod = false;
					object[] arrRoundTripAttributes = method.GetCustomAttributes(ROUND_TRIP_ATTRIBUTE_TYPE, false);
					// Only the first RoundTripAttribute is read. No attribute gives true; an
					// attribute with Restricted=false gives false; one with Restricted=true gives
					// true.
					if (arrRoundTripAttributes.Length == 0 || ((RoundTripAttribute) arrRoundTripAttributes[0]).Restricted)
					{
						bRoundTripMethod = true;
					}

					bool bMigratedService = false;
					string deprecatedNamespace = null;
					object[] arrMigratedServiceAttributes = method.GetCustomAttributes(MIGRATED_SERVICE_ATTRIBUTE_TYPE, false);
					if (arrMigratedServiceAttributes.Length != 0)
					{
						bMigratedService = true;
						// Can be null or empty. The proxy generator then falls back to the
						// handler's own namespace.
						deprecatedNamespace = ((MigratedServiceAttribute) arrMigratedServiceAttributes[0]).DeprecatedNamespace;
					}

					// A later method with the same name overwrites the earlier entry.
					m_diMethods[method.Name] = new RpcMethod(method, bRoundTripMethod, bMigratedService, deprecatedNamespace);
				}
			}
			//Extract and create TypeInformation for the class and all data transfer types.
			m_arrMetaTypes = Array.ConvertAll(m_type.GetCustomAttributes(typeof(TypeInformationAttribute), false), attribute => (attribute as TypeInformationAttribute).Type);
			TypeInformationGenerator generator = new TypeInformationGenerator(new Privitix.Validation.Framework.PropertyDescription.PrivitixDefaultValidatablePropertyDescriber());
			// Replaces the empty dictionary from the field initializer; the proxy generator writes
			// each entry of this result into the generated script.
			m_diValidationMetaData = generator.RecursiveCreateFromAssembly(m_arrMetaTypes);

			// The class-level flag is separate from the per-method flags; the proxy generator
			// treats either one as marking a method migrated.
			m_migratedService = type.GetCustomAttributes(MIGRATED_SERVICE_ATTRIBUTE_TYPE, false).Length != 0;
		}

		/// <summary>
		/// The lookup is case-sensitive; an unknown name raises MissingMethodException carrying the
		/// reflected type's full name.
		/// </summary>
		public RpcMethod GetMethod(string name)
		{
			RpcMethod rt = null;
			if (!m_diMethods.TryGetValue(name, out rt))
			{
				throw new MissingMethodException(ReflectingType.FullName, name);
			}
			return rt;
		}

		/// <summary>
		/// Returns a new array on each call, in dictionary enumeration order.
		/// </summary>
		public RpcMethod[] GetMethods()
		{
			RpcMethod[] methods = new RpcMethod[m_diMethods.Count];
			m_diMethods.Values.CopyTo(methods, 0);
			return methods;
		}

		/// <summary>
		/// Returns the cached array itself, so every caller shares one instance.
		/// </summary>
		public Type[] GetMetaTypes()
		{
			return m_arrMetaTypes;
		}

		/// <summary>
		/// Returns the cached dictionary itself, not a copy.
		/// </summary>
		public Dictionary<Type, List<TypeDescription>> GetValidationMetaData()
		{
			return m_diValidationMetaData;
		}

		public Type ReflectingType
		{
			get { return m_type; }
		}

		public bool MigratedService
		{
			get
			{
				return m_migratedService;
			}
		}

	}
}
