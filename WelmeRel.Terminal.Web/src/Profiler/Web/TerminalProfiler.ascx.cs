using Privitix.Web.UI;

namespace WelmeRel.Terminal.Profiler.Web
{
	public class TerminalProfiler : UserControlBase, ILayoutContent
	{
		#region Event handlers

		public void OnLoaded(bool bIsPostBack)
		{
			// If plugin script file "TerminalProfiler" not previously registered (with this type),
			// register it.
			if (!Page.ClientScript.IsStartupScriptRegistered(base.GetType(), "terminal_profiler"))
			{
				// Type and key must match the check above. base.GetType() returns the runtime
				// type, so each derived control class registers the script separately.
				Page.ClientScript.RegisterStartupScript(base.GetType(),
					"terminal_profiler",
					@"<script type=""text/javascript"" src=""..\Resources\ScriptPlugins\com.WelmeRel\TerminalWindow\Profiler\TerminalProfiler.js""></script>");
			}
		}
		#endregion
	}
}
