using System;
using System.Collections.Generic;
using Privitix.Reflection;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Base for ScriptEvaluator extenders.
    /// </summary>
    [BaseType( Description = "Base for evaluator extenders.")]
    public abstract class ScriptEvaluatorExtenderBase : ILoadable
    {
        /// <summary>
        /// Dependencies.
        /// </summary>
        /// <returns>A list of dependencies.</returns>
        public virtual List<Type> Dependencies { get { return null; } }

        /// <summary>
        /// Install.
        /// </summary>
        /// <param name="loadableType"></param>
        public void Install( LoadableType loadableType )
        {
        }



        /// <summary>
        /// Upgrade.
        /// </summary>
        /// <param name="loadableType"></param>
        public void Upgrade( LoadableType loadableType )
        {
        }

        /// <summary>
        /// Load.
        /// </summary>
        /// <param name="loadableType"></param>
        public void Load( LoadableType loadableType )
        {
        }
    }
}
