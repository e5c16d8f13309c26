using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace Privitix.Json.Rpc
{
	/// <summary>
	/// JSON-RPC service of a plug-in: a loadable type (found by TypeCollection.LoadByBaseType) whose
	/// client proxy the dependency handler lists under Namespace and Url (its loadable_type row names this class as base type).
	/// </summary>
	[BaseType(Description = "JSON-RPC service of a plug-in")]
	public abstract class PluginableJsonServiceBase : JsonServiceBase, IPluginableService, ILoadable
	{
		#region IPluginableService Members

		public abstract string Namespace { get; }

		public abstract string Url { get; }

		#endregion

		#region ILoadable Members

		/// <summary>
		/// A service has nothing to load, install or upgrade; it is created per request.
		/// </summary>
		public virtual void Load(LoadableType loadableType)
		{
		}

		public virtual void Install(LoadableType loadableType)
		{
		}

		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		public virtual List<Type> Dependencies
		{
			get { return new List<Type>(); }
		}

		#endregion
	}
}
