/*
 * Declares generic action, function and predicate delegates that take up to four arguments.
 */
namespace Privitix.Functional
{
    /// <summary>
    /// These share their names with the System delegates. Where both namespaces are imported,
    /// references must be qualified, as IDispatcher does with Functional.Action.
    /// </summary>
    public delegate void Action();

    public delegate void Action<T1, T2>(T1 arg1, T2 arg2);

    public delegate void Action<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);

    public delegate void Action<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

    /// <summary>
    /// BinaryFunction has the same shape as Func&lt;T1, T2, TResult&gt; but is a distinct delegate
    /// type, so an instance of one does not convert to the other.
    /// </summary>
    public delegate R BinaryFunction<T0, T1, R>(T0 a0, T1 a1);

    public delegate bool BinaryPredicate<T0, T1>(T0 lhs, T1 rhs);

    public delegate TResult Func<TResult>();

    public delegate TResult Func<T, TResult>(T arg);

    public delegate TResult Func<T1, T2, TResult>(T1 arg1, T2 arg2);

    public delegate TResult Func<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);

    public delegate TResult Func<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

    public delegate R UnaryFunction<T, R>(T arg);

    public delegate bool UnaryPredicate<T>(T value);

    /// <summary>
    /// The one-argument void delegate. This file declares no single-argument Action&lt;T&gt;.
    /// </summary>
    public delegate void VoidFunctionTemplateDelegate<A0>(A0 a0);

    public delegate void VoidFunctionTemplateDelegate<A0, A1>(A0 a0, A1 a1);

    public delegate void VoidFunctionTemplateDelegate<A0, A1, A2>(A0 a0, A1 a1, A2 a2);

    public delegate void VoidFunctionTemplateDelegate<A0, A1, A2, A3>(A0 a0, A1 a1, A2 a2, A3 a3);
}
