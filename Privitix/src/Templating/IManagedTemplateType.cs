namespace Privitix.Templating
{
	/// <summary>
	/// Marks a template type whose objects are owned by another template object: an export writes
	/// them only where their owner references them, not as children of their parent template.
	/// </summary>
	public interface IManagedTemplateType
	{
	}
}
