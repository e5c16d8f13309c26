using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("2.3.1.2076")]
