using System;
using System.Collections.Generic;
using Privitix.Reflection;
using WelmeRel.Online.Directory;

namespace WelmeRel.Chat
{
	/// <summary>
	/// Chat capabilities of one device type. Subclasses marked [Loadable] are registered by the
	/// type scan like extenders; a user of them finds them by this base type, matches
	/// CreateDeviceDefinition against the device's definition and reads the capabilities from
	/// Install. The scan's own install, upgrade and load steps have nothing to store.
	/// </summary>
	[BaseType(Description = "Chat definition of a device type.")]
	public abstract class ChatDefinition : ILoadable
	{
		/// <summary>
		/// A new instance of the device definition this chat definition belongs to.
		/// </summary>
		public abstract DeviceDefinition CreateDeviceDefinition();

		/// <summary>
		/// The chat capabilities of the device type.
		/// </summary>
		public abstract ChatProperties Install();

		#region ILoadable members

		public virtual List<Type> Dependencies
		{
			get { return null; }
		}

		void ILoadable.Install(LoadableType loadableType) { }

		void ILoadable.Upgrade(LoadableType loadableType) { }

		void ILoadable.Load(LoadableType loadableType) { }

		#endregion
	}
}
