/*
 * Merging comparison: GreaterOrEqual (0) or Greater (1).
 */
namespace Privitix.Templating
{
	public enum MergingBehavior
	{
		GreaterOrEqual,
		Greater
	}
}
