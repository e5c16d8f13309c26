/*
 * Base type for loadable HTTP handlers. A listener calls the internal ProcessRequest overload,
 * which stores that listener before running the subclass's ProcessRequest, so that
 * TriggerProcessRequestError can forward errors to the listener's OnError handlers. Load sets
 * Version from the loadable type's version string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Http
{
    [BaseType]
    public abstract class GenericHttpHandler : ILoadable
    {
        private GenericHttpListenerBase _listener;

        public abstract void ProcessRequest(HttpListenerContext context);
        public abstract string Namespace { get; }

        internal void ProcessRequest(HttpListenerContext context, GenericHttpListenerBase listener)
        {
            _listener = listener;
            ProcessRequest(context);
        }

        protected void TriggerProcessRequestError(Exception ex)
        {
            // Relies on the internal ProcessRequest overload having set _listener first.
            _listener.TriggerProcessRequestError(this, ex);
        }

        public void Load(LoadableType loadableType)
        {
            Version = new Version(loadableType.Version);
        }

        public virtual void Install(LoadableType loadableType)
        {}

        public virtual void Upgrade(LoadableType loadableType)
        {}

        public List<Type> Dependencies
        {
           get {return new List<Type>(); }
        }

        public Version Version
        {
            get; private set;
        }
    }
}
