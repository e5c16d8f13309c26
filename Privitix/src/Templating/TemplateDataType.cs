namespace Privitix.Templating
{
	/// <summary>
	/// Kind of template data; stored as the template version of objects registered by code.
	/// </summary>
	public enum TemplateDataType
	{
		Binary = 1
	}
}
