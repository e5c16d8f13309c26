/*
 * The lifecycle states of a job assignment, set through JobWriter.SetState.
 */
using Privitix.Geo;
using Privitix.DAO;
using WelmeRel.Dispatch.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Dispatch
{
	public enum JobAssignmentState
	{ Queued, Pending, Started, Finished, Aborted }
}
