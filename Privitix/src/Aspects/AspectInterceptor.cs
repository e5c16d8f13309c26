/*
 * Wraps an intercepted call in the aspect attributes found on the assemblies, types and methods of
 * both the called and the target method. One MethodExecutionArgs travels through every hook:
 * OnEntry in list order, parameter validation, the real call and OnSuccess in list order. On
 * failure OnException runs in reverse order, and OnExit always runs in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Privitix.Collections;
using Privitix.Functional.Linq;
using Privitix.Ioc;
using Privitix.Reflection;

namespace Privitix.Aspects
{
	public abstract class AspectInterceptor : IInterceptor
	{
		private static OnMethodBoundaryAspectAttribute[] EmptyAspectsOnMethodBoundary = new OnMethodBoundaryAspectAttribute[0];
		private static OnExceptionAspectAttribute[] EmptyAspectsOnException = new OnExceptionAspectAttribute[0];

		protected AspectInterceptor()
		{
		}

		public virtual void Intercept(IInterceptedInvocation invocation)
		{
			// Aspects are gathered from the target and declaring assemblies, types and methods, so
			// an empty list with no parameter aspects means the call runs with no hooks at all.
			var aspects = CollectAspects(invocation);
			if (aspects.Count > 0 || CollectParameterAspects(invocation.TargetMethod, invocation.Method).Count > 0)
			{
				//	Aspect custom attributes unique per method invocation:
				var aspectsIgnore = aspects.OfType<IgnoreAspectAttribute>().Any();
				var ignoreOnMethodBoundaryAspects = aspectsIgnore || aspects.OfType<IgnoreOnMethodBoundaryAspectAttribute>().Any();
				var ignoreOnExceptionAspects = aspectsIgnore || aspects.OfType<IgnoreOnExceptionAspectAttribute>().Any();

				//	Aspect custom attributes could be duplicated many times per method invocation:
				var aspectsOnMethodBoundary = ignoreOnMethodBoundaryAspects ? EmptyAspectsOnMethodBoundary : aspects.OfType<OnMethodBoundaryAspectAttribute>().ToArray();
				// Boundary aspects derive from OnExceptionAspectAttribute, so they land in this
				// list too and get OnException.
				var aspectsOnException = ignoreOnExceptionAspects ? EmptyAspectsOnException : aspects.OfType<OnExceptionAspectAttribute>().ToArray();

				// This one object is shared by all aspects of the call, so State or ReturnValue
				// set by one aspect is seen by the rest.
				var argsMethodExecution = new MethodExecutionArgs(
					invocation.Method,
					invocation.Target,
					invocation.TargetType,
					invocation.TargetMethod,
					invocation.Arguments
				);

				try
				{
					aspectsOnMethodBoundary.ForEach(aspect => aspect.OnEntry(argsMethodExecution));

					var parameterAspects = CollectParameterAspects(invocation.TargetMethod, invocation.Method);
					// Validation runs even when ignore attributes empty both lists. Every failing
					// parameter adds its exception, so two NotNull parameters passed null give two
					// ArgumentNullExceptions in one throw.
					var exceptions = parameterAspects
						.Where(parameterAspect => parameterAspect.Aspect is DataValidationAspectAttribute)
						.Select(parameterAspect => ((DataValidationAspectAttribute) parameterAspect.Aspect).ValidateData(
							DataLocationType.Parameter,
							parameterAspect.Parameter.Name,
							parameterAspect.Parameter.ParameterType,
							invocation.Arguments[parameterAspect.Index]
						))
						.Where(exception => exception != null)
						.ToArray();
					
					if (exceptions.Length > 0)
					{
						// Thrown before Proceed, so the target never runs, but OnException and
						// OnExit still do.
						throw new DataValidationException(exceptions);
					}

					invocation.Proceed();

					argsMethodExecution.ReturnValue = invocation.ReturnValue;

					aspectsOnMethodBoundary.ForEach(aspect => aspect.OnSuccess(argsMethodExecution));
				}
				catch (Exception exception)
				{
					argsMethodExecution.Exception = exception;

					aspectsOnException.Reverse().ForEach(aspect => aspect.OnException(argsMethodExecution));

					throw;
				}
				finally
				{
					// Runs after failures too, including failures in OnEntry or in validation.
					aspectsOnMethodBoundary.Reverse().ForEach(aspect => aspect.OnExit(argsMethodExecution));
				}
			}
			else
			{
				invocation.Proceed();
			}
		}

		/// <summary>
		/// Ties a data-level aspect to the parameter it sits on and to that parameter's position in
		/// the argument list.
		/// </summary>
		private sealed class ParameterAspect
		{
			public int Index { get; private set; }
			public ParameterInfo Parameter { get; private set; }
			public DataLevelAspectAttribute Aspect { get; private set; }

			public ParameterAspect(int index, ParameterInfo parameter, DataLevelAspectAttribute aspect)
			{
				Index = index;
				Parameter = parameter;
				Aspect = aspect;
			}
		}

		private static ICollection<AspectAttribute> CollectAspects(IInterceptedInvocation invocation)
		{
            var aspects = new ICustomAttributeProvider[]
			{
				invocation.TargetType.Assembly,
				invocation.Method.DeclaringType.Assembly,
				invocation.TargetType,
				invocation.Method.DeclaringType,
				invocation.TargetMethod,
				invocation.Method
			}.Distinct().SelectMany(cap => cap.GetCustomAttributes<AspectAttribute>(true)).Distinct().ToArray();

			return aspects;
		}

		/// <summary>
		/// Matches the parameters of the given methods by position. The first method's list sets
		/// each index, and that index also takes the parameter at the same position in every other
		/// method, so an aspect on either method's parameter gets that Index.
		/// </summary>
		private static ICollection<ParameterAspect> CollectParameterAspects(params MethodInfo[] methods)
		{
			var groupsByMethod = methods.Distinct().Select(mi => mi.GetParameters()).ToArray();

			var parameterAspects = groupsByMethod.Take(1).SelectMany(
				groupByMethod => groupByMethod.Select(	//	groupByMethod is of type ParameterInfo[] 
					(propertyInfo, idx) => new[] { propertyInfo }.Union(groupsByMethod.Skip(1).Select(groupByMethod2 => groupByMethod2.ElementAt(idx))) //	Enumerable of 1-1 PropertiesInfo
					)
				)
				.SelectMany(
					(groupByParameter, idx) => groupByParameter.SelectMany(
						propertyInfo => propertyInfo.GetCustomAttributes<DataLevelAspectAttribute>().Select(
							aspect => new ParameterAspect(idx, propertyInfo, aspect)
							)
						)
					)
				.ToArray();

			return parameterAspects;
		}
	}
}
