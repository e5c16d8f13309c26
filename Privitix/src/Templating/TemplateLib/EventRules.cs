using System;

namespace Privitix.Templating.TemplateLib
{
	/// <summary>
	/// Event rules of the template library, found in an application by their template guid.
	/// </summary>
	public static class EventRules
	{
		/// <summary>
		/// Default driver identification rule.
		/// </summary>
		public static readonly LibRef DriverRule_001 = new LibRef(new Guid("3b8e2a61-5d0f-4c7e-9a14-2f6c8d9e0b71"));
	}
}
