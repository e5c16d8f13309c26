using System;

namespace Privitix.ObjectEvent
{
    /// <summary>
    /// Like a normal publisher, but bound to a project
    /// </summary>
    public interface IApplicationAwarePublisher : IPublisher
    {
        /// <summary>
        /// Application that the publisher is bound to.
        /// </summary>
        Int32 ApplicationID
        {
            get;
        }

    }
}
