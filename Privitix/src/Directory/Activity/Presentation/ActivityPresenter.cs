/*
 * Connects an activity view to ActivityReader. The constructor subscribes to the view's filter
 * event. Each filter request flushes the cache via the reader and runs the query. It then shows
 * the rows and clears the error text, or shows the exception message if any step fails.
 */
using System;
using System.Collections.Generic;
using Privitix.MVP;

namespace Privitix.Directory.Activity.Presentation
{
	public class ActivityPresenter : IPresenter
	{
		private readonly IActivityView m_activityView;

		public ActivityPresenter(IActivityView activityView)
		{
			m_activityView = activityView;
			m_activityView.OnFilter += new FilterActivityEventHandler(m_activityView_OnFilter);
		}

		void m_activityView_OnFilter(DateTime dtStartTime, DateTime dtEndTime, IEnumerable<Int32> arrUserIDs, IEnumerable<Int32> arrApplicationIDs, IEnumerable<InterfaceType> arrInterfaces)
		{
			try
			{
				ActivityReader reader = new ActivityReader();

				// Copying into a List runs the lazy query inside the try, so errors such as a
				// missing application id reach the catch.
				List<ActivityBag> activityList = new List<ActivityBag>(reader.GetByParams(dtStartTime, dtEndTime, arrUserIDs, arrApplicationIDs, arrInterfaces));

				m_activityView.ShowResults(activityList);

				m_activityView.SetError("");
			}
			catch (Exception ex)
			{
				m_activityView.SetError("Error. (" + ex.Message + ")");
			}

		}
	}
}
