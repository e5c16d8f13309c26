/*
 * Removes user action data in batches using the cutoff PeriodDateTime, first for the current
 * ApplicationID and then for ID zero. The two counts are summed and reported as a single progress
 * message. The base class supplies ApplicationID, PeriodDateTime and Application.
 */
#region Using Directives

using System;
using WelmeRel.Cleanup.Providers;
using Privitix.Reflection;
using WelmeRel.Terminal.UserAction;

#endregion Using Directives

namespace WelmeRel.Terminal.Cleanup
{
    [Loadable(Description = "User action cleanup provider.", Installable = false)]
    public class UserActionCleanupProvider : CleanupProvider
    {
        #region Constructors

        public UserActionCleanupProvider()
        {
        }

        #endregion Constructors

        #region Properties

        public override String Name
        {
            get { return "User Action"; }
        }

        /// <summary>
        /// All periods (days to years); the cutoff comes from PeriodDateTime.
        /// </summary>
        public override CleanupProvider.TimeSpanSpec TimeSpan
        {
            get { return TimeSpanSpec.All; }
        }

        #endregion Properties

        #region Methods

        protected override void DoExecute()
        {
            Int32 deleted = 0;
            Int32 currentDelete = 0;
            // Each call is passed COMMIT_SIZE, and a return equal to it is taken to mean more may
            // remain, so the loop repeats until a call returns less. If the calls return 500, 500
            // and 200, the first two are added inside the loop, the 200 after it, and deleted
            // becomes 1200.
            while ((currentDelete = UserActionWriter.RemoveUserActionData(ApplicationID, PeriodDateTime, COMMIT_SIZE)) == COMMIT_SIZE)
            {
                deleted += currentDelete;
            }

            // Handles the final delete which will be less than COMMIT_SIZE.
            deleted += currentDelete;

            // Repeats the same batched removal for application ID zero, adding to the same running
            // total.
            while ((currentDelete = UserActionWriter.RemoveUserActionData(0, PeriodDateTime, COMMIT_SIZE)) == COMMIT_SIZE)
            {
                deleted += currentDelete;
            }

            // Handles the final delete which will be less than COMMIT_SIZE.
            deleted += currentDelete;

            // Reports step one of one, so progress shows only once both passes finish.
            UpdateProgress(1, 1, String.Format("Deleted {0} User Action records in {1} until {2}", deleted, Application.Name, PeriodDateTime.ToShortDateString()));
        }

        #endregion Methods

        #region Fields

        /// <summary>
        /// Batch size for each removal call, and also the threshold that decides whether another
        /// call is made.
        /// </summary>
        protected static readonly Int32 COMMIT_SIZE = 500;

        #endregion Fields
    }
}
