// Packages
using System;
using Privitix;
using Privitix.Web.UI;
using WelmeRel.Terminal.Scheduling;
using System.Web.UI.WebControls;

namespace WelmeRel.Terminal.Web
{
  /// <summary>
  /// Shows the scheduler's tasks in a repeater, read and bound only on the first, non-postback
  /// load.
  /// </summary>
  public class ToolsScheduler : UserControlBase, ILayoutContent
  {
    protected Repeater RepeaterTasks;

    public void OnLoaded(bool bIsPostBack)
    {
      if (bIsPostBack == false)
      {
        SchedulerReader reader = new SchedulerReader();

        RepeaterTasks.DataSource = reader.GetTasks();
        // The handler is attached in code just before DataBind, so it fills each item during this
        // bind only.
        RepeaterTasks.ItemDataBound += new RepeaterItemEventHandler(RepeaterTasks_ItemDataBound);
        RepeaterTasks.DataBind();
      }
    }

    private void RepeaterTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
      // Header, footer and separator items have no task and are skipped.
      if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
      {
        TaskDescriptionBag task = (TaskDescriptionBag)e.Item.DataItem;

        Literal litName = (Literal)e.Item.FindControl("LiteralName");
        litName.Text = task.TaskID;
        Literal litGroup = (Literal)e.Item.FindControl("LiteralGroup");
        litGroup.Text = task.Group;
        Literal litExecCount = (Literal)e.Item.FindControl("LiteralExecCount");
        litExecCount.Text = task.ExecutionCount.ToString();
        Literal litLast = (Literal)e.Item.FindControl("LiteralLastExec");
        // DateTime.MinValue is shown as "N/A"; any other time is converted to the locale's time
        // zone.
        litLast.Text = task.LastExecuted > DateTime.MinValue ? WebContext.Locale.TimeZone.ToLocalTime(task.LastExecuted).ToString() : "N/A";
        Literal litNext = (Literal)e.Item.FindControl("LiteralNextExec");
        litNext.Text = task.NextExecute > DateTime.MinValue ? WebContext.Locale.TimeZone.ToLocalTime(task.NextExecute).ToString() : "N/A";
        Literal litState = (Literal)e.Item.FindControl("LiteralState");
        litState.Text = task.State.ToString();
        Literal litSchedulerName = (Literal)e.Item.FindControl("LiteralScheduler");
        litSchedulerName.Text = task.SchedulerName;
      }
    }
  }
}
