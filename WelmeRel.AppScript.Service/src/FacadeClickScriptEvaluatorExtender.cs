using System;
using Privitix.Reflection;
using WelmeRel.AppScript;
using WelmeRel.WebServiceScript.ServiceFacade;
using WelmeRel.Online.Scripting;

namespace WelmeRel.AppScript.Service
{
	/// <summary>
	/// Provides definition of scriptable Facade objects for scripts run by a <see cref="WelmeRel.Online.Scripting.ClickScriptEvaluator"/>.
	/// </summary>
	[Loadable(Description="Extends ClickScriptEvaluator.", Installable=false)]
	public class FacadeClickScriptEvaluatorExtender : WelmeRel.Online.Scripting.ClickScriptEvaluator.Extender
	{
		#region CONSTRUCTORS

		/// <summary>
		/// Initialize the extender.
		/// </summary>
		public FacadeClickScriptEvaluatorExtender() : base((WelmeRel.Online.Scripting.ClickScriptEvaluator)null)
		{ }

		/// <summary>
		/// Initialize the extender for the given <see cref="WelmeRel.Online.Scripting.ClickScriptEvaluator"/> for use with an extending evaluator.
		/// </summary>
		public FacadeClickScriptEvaluatorExtender(WelmeRel.Online.Scripting.ClickScriptEvaluator evaluator) : base(evaluator)
		{ }

		#endregion CONSTRUCTORS

		#region METHODS

		/// <summary>
		/// Create a new instance of this extender for the given evaluator.
		/// </summary>
		public override void Create(WelmeRel.Online.Scripting.ScriptEvaluator evaluator)
		{
			// The new extender is not kept here; registration is left to the base constructor. A
			// non-click evaluator turns into null through the "as" cast.
			new FacadeClickScriptEvaluatorExtender(evaluator as WelmeRel.Online.Scripting.ClickScriptEvaluator);
		}

		/// <summary>
		/// Expose scriptable Facade objects for scripts run by a click script evaluator.
		/// </summary>
		protected override void DoExtendEvaluator()
		{
			// Each factory runs when a script needs the object, so ClickScript.ApplicationID is
			// read for the script being run, not at setup.
			Evaluator.ExposeToTypes("tags", () =>
				{
					return new TagServiceExposable(ClickScript.ApplicationID, Engine.Global);
				},
				new Type[]{
					typeof(UserRightClickMenuClickScript),
					typeof(CommandClickScript),
					typeof(EditUserClickScript),
					typeof(TimerClickScript),
					typeof(NotifierClickScript),
					typeof(RouteMessageClickScript),
					typeof(PipeClickScript)});

			// "commands" reaches only timer and notifier scripts; scripts started by user actions
			// cannot issue commands through this object.
			Evaluator.ExposeToTypes("commands", () =>
				{
					return new CommandServiceExposable(ClickScript.ApplicationID);
				},
				new Type[]{typeof(TimerClickScript), typeof(NotifierClickScript)});

			// "directory" is limited to timer and routed-message scripts, a different set from
			// "commands".
			Evaluator.ExposeToTypes("directory", () =>
				{
					return new DirectoryServiceExposable(ClickScript.ApplicationID, Engine.Global);
				},
				new Type[]{typeof(TimerClickScript), typeof(RouteMessageClickScript)});
		}

		#endregion METHODS
	}
}
