/*
 * Enumerates two class variants, DB and NoDB, with no other members.
 */
namespace Privitix.License
{
	public enum ClassType { DB, NoDB };
}
