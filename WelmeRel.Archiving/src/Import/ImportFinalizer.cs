using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.Archiving.Import
{
    /// <summary>
    /// Work a part does after an import under a rule has ended ([Loadable] subclasses).
    /// </summary>
    [BaseType(Description = "Import finalizer base.")]
    public abstract class ImportFinalizer : ILoadable
    {
        public abstract void PostImport(ImportRule rule, ImportOutcome importOutcome);

        #region ILoadable members

        public virtual List<Type> Dependencies { get { return null; } }

        public void Install(LoadableType loadableType) { }

        public void Upgrade(LoadableType loadableType) { }

        public void Load(LoadableType loadableType) { }

        #endregion
    }
}
