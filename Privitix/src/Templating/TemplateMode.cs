namespace Privitix.Templating
{
	/// <summary>
	/// Enum used by ImportOptions to describe how
	/// the template should be imported.
	/// </summary>
	public enum TemplateMode
	{
		/// <summary>
		/// How an import applies the template.
		/// </summary>
		Default,
		Copy,	
		Merge,
		MergeNewPartial,
        Archive,
		Edit,
		Full,
		Layout,
		MergeToExisting,
		Replace,
		Update
	}
}
