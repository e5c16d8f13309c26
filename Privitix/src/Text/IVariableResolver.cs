namespace Privitix.Text
{
    /// <summary>
    /// Looks up template variables by key.
    /// </summary>
    public interface IVariableResolver
    {
        /// <summary>
        /// Looks up a variable by key. Use ContainsKey to test first.
        /// </summary>
        TemplateVariable this[string key]
        {
            get;
        }

        bool ContainsKey(string key);
    }

    /// <summary>
    /// Variable resolver that supports functions.
    /// </summary>
    public interface IFunctionVariableResolver : IVariableResolver
    {
        /// <summary>
        /// Looks up a variable with a function applied.
        /// </summary>
        TemplateVariable this[string key, string strFunction]
        {
            get;
        }

        bool SupportFunction(string func);
    }

    /// <summary>
    /// Resolves a function over several keys.
    /// </summary>
    public interface IFunctionVariableResolverExt01
    {
        /// <summary>
        /// Applies one function over several keys.
        /// </summary>
        TemplateVariable this[string[] keys, string strFunction]
        {
            get;
        }
    }

    /// <summary>
    /// Resolves a combined function over several keys.
    /// </summary>
    public interface IFunctionVariableResolverExt02
    {
        /// <summary>
        /// Applies a function and a sub-function over several keys.
        /// </summary>
        TemplateVariable this[string[] keys, string strFunction, string strSubFunction]
        {
            get;
        }

        bool SupportCombinedFunction(string strFunc, string strSubFunc);
    }
}
