using System;
using System.Collections.Generic;

namespace Privitix.Text
{
    /// <summary>
    /// Resolves variables of a template.
    /// </summary>
    public interface ITemplateResolver
    {
        /// <summary>
        /// Resolves one variable, and lists the supported ones.
        /// </summary>
        TemplateVariable Resolve(TemplateParser p, string strVariable);

        List<TemplateVariable> SupportedVariables
        {
            get;
        }
    }

    /// <summary>
    /// Template resolver that supports functions on variables.
    /// </summary>
    public interface IFunctionTemplateResolver : ITemplateResolver
    {
        /// <summary>
        /// Lists the functions allowed on a variable.
        /// </summary>
        List<string> GetSupportedFunctionsOnVariable(TemplateVariable @var);
    }

    /// <summary>
    /// Resolves template variables that depend on an item and an application.
    /// </summary>
    public interface IDynamicTemplateResolver
    {
        /// <summary>
        /// Type of item instance that Resolve requires.
        /// </summary>
        Type Requires
        {
            get;
        }

        /// <summary>
        /// The item and application ID let the result depend on both.
        /// </summary>
        TemplateVariable Resolve(TemplateParser p, string strVariable, object oItemInstance, int iApplicationID);

        /// <summary>
        /// The supported variables differ per application.
        /// </summary>
        List<TemplateVariable> GetSupportedVariables(int iApplicationID);
    }
}
