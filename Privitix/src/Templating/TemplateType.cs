namespace Privitix.Templating
{
	/// <summary>
	/// Type of template.
	/// </summary>
	public enum TemplateType
	{
		/// <summary>
		/// Default template or application entity.
		/// </summary>
		Default,
		ApplicationEntity,
		Application,
		Element,
		EventRule,
		LinkScript,
		Normal,
		Output,
		Stensil,
		Tag,
		Webtool
	};
}
