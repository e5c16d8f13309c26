/*
 * Declares the attribute C# uses to mark extension methods, visible only within this assembly.
 */
using System;

namespace System.Runtime.CompilerServices
{
  [AttributeUsage( AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method )]
  internal sealed class ExtensionAttribute : Attribute
  {
  }
}
