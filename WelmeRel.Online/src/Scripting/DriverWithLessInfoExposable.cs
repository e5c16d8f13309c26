/*
 * Driver variant of the reduced user wrapper; it keeps the inherited fuel-consumption value but
 * hides it from the script editor.
 */
using Privitix.Directory;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	public class DriverWithLessInfoExposable : UserWithLessInfoExposable
	{
		#region constructors
		/// <summary>
		/// constructor for creating user for user case
		/// </summary>
		public DriverWithLessInfoExposable(WelmeRel.Online.Directory.GateUserBag user, int iApplicationID, Jint.Native.IGlobal global)
			: base(user, iApplicationID, global)
		{
		}
		#endregion

		#region Public exposables

		/// <summary>
		/// Overridden only to carry the hiding attribute; the value is the base one.
		/// </summary>
		[HiddenFromEditor]
		public override double expFuelConsumption
		{
			get
			{
				return base.expFuelConsumption;
			}
		}

		#endregion
	}

}
