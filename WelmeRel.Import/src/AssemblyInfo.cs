using System.Reflection;

[assembly: AssemblyTitle("WelmeRel.Import")]
[assembly: AssemblyVersion("3.0.0.2583")]
