/*
 * Reads scheduler tasks together with the name of their scheduler. GetTasks is an iterator, so the
 * SQL text is stored and the query runs only when the caller enumerates the result. Each row
 * becomes one TaskDescriptionBag.
 */
using System.Data;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Scheduling;

namespace WelmeRel.Terminal.Scheduling.DAO
{
  public class SchedulerReaderDAO : DAOReaderBase
  {
    private string m_strSqlCommand;


    /// <summary>
    /// Get all tasks.
    /// </summary>
    /// <returns>A enumerable of TaskDescriptionBag objects.</returns>
    public IEnumerable<TaskDescriptionBag> GetTasks()
    {
      // GetSqlCommand returns this field, so the text must be assigned before Execute is
      // enumerated.
      m_strSqlCommand = "SELECT st.*, s.scheduler_name FROM scheduler_task st JOIN scheduler s " +
        "ON s.scheduler_id = st.scheduler_id ORDER BY s.scheduler_name ASC, st.task_name ASC";

      foreach (IDataReader reader in Execute())
      {
        // The integer state is cast to TaskState; in C# the cast succeeds even when no enum member
        // has that value.
        yield return new TaskDescriptionBag(
          GetString(reader, "task_name"),
          GetString(reader, "task_group"),
          GetInteger(reader, "exec_count"),
          GetUTCDateTime(reader, "last_exec_time_stamp"),
          GetUTCDateTime(reader, "next_exec_time_stamp"),
          (TaskState)GetInteger(reader, "state"),
          GetString(reader, "scheduler_name"));
      }
    }

    /// <see cref="Privitix.DAO.DAOReaderBase.GetSqlCommand"/>
    protected override string GetSqlCommand()
    {
      return m_strSqlCommand;
    }


  }
}
