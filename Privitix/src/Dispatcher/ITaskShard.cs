/*
 * Contract for one queue of a dispatcher that takes actions and reports its ID, name, queue length
 * and working state. It also reports average and median figures, the average as a double and the
 * median as an int.
 */
using System;

namespace Privitix.Dispatcher
{
    /// <summary>
    /// A single queue of a dispatcher.
    /// </summary>
    internal interface ITaskShard : IDisposable
    {
        bool Enqueue(Functional.Action action);

        int QueueLength();

        int ID
        {
            get;
        }

        string Name
        {
            get;
        }

        double Average();

        int Median();

        bool IsWorking
        {
            get;
        }
    }
}
