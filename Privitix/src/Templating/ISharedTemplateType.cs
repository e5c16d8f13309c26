namespace Privitix.Templating
{
	/// <summary>
	/// Marks a template type whose objects are shared by all applications: an import binds to the
	/// existing object with the same template guid wherever it is instead of creating a copy.
	/// </summary>
	public interface ISharedTemplateType
	{
	}
}
