/*
 * Flag set of wizard buttons; each value is a distinct bit, so buttons combine with bitwise OR.
 */
using System;

namespace WelmeRel.ServerInstall
{
	[Flags]
	public enum WizardButtons
	{
		None = 0,
		Back = 1,
		Next = 2,
		Finish = 4
	}
}
