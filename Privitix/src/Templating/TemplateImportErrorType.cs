/*
 * Categories of template import error, valued by position from Privilege 0 to
 * UnknownPrivilegeObject 6.
 */
namespace Privitix.Templating
{
	public enum TemplateImportErrorType
	{
		Privilege,
		Tag,
		Plugin,
		Report,
		IconCategory,
		Language,
		UnknownPrivilegeObject
	}
}
