/*
 * Abstract base for ILayout implementations. Each subclass defines how another layout is merged
 * into it.
 */
namespace Privitix.Web.UI
{
	using Privitix.Directory;

	public abstract class Layout : ILayout
	{		
		public abstract void Merge(ILayout layout);
	}
}
