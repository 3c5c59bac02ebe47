using System.Reflection;
using System.Runtime.CompilerServices;
[assembly: AssemblyVersion("2.1.0.0")]
