using System;
using Privitix.Directory;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// A list of GateGroup objects.
	/// </summary>
	public class GateGroupCollection : GroupCollection
	{
		/// <summary>
		/// Class constructor.
		/// </summary>
		public GateGroupCollection() : base()
		{
		}

		/// <summary>
		/// Method that handles multiple list types, that does not have a common base class.
		/// </summary>
		/// <returns>The objects in my list typeof(class).</returns>
		protected override Type GetItemType()
		{
			// Tells the base collection which item type it holds, so it holds GateGroup objects.
			return typeof(GateGroup);
		}
	}
}
