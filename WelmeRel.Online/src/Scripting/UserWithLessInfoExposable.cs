using Privitix.Directory;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// User view that hides isDriver from the editor and shows username without an input element.
	/// </summary>
	public class UserWithLessInfoExposable : UserExposable
	{
		#region constructors
		/// <summary>
		/// constructor for creating user for user case
		/// </summary>
		public UserWithLessInfoExposable(WelmeRel.Online.Directory.GateUserBag user, int iApplicationID, Jint.Native.IGlobal global)
			: base(user, iApplicationID, global)
		{
		}
		#endregion

		#region Public exposables

		/// <summary>
		/// Overridden only to change the editor attributes; the value comes straight from the base.
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Username of the current user.")]
		public override string username
		{
			get { return base.username; }
		}

		/// <summary>
		/// Decribes if user is driver
		/// </summary>
		[HiddenFromEditor]
		public override bool isDriver
		{
			get
			{
				return base.isDriver;
			}
		}

		#endregion
	}
}
