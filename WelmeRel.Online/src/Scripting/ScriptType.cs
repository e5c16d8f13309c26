/*
 * Distinguishes field scripts from event scripts; values start at one.
 */
namespace WelmeRel.Online.Scripting
{
	public enum ScriptType
	{
		Field = 1,
		Event = 2
	}
}
