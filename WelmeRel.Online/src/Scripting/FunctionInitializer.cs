/*
 * Parameterless factory delegate that returns a System.Delegate.
 */
using System;

namespace WelmeRel.Online.Scripting
{
    public delegate Delegate FunctionInitializer();
}
