using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("ObroRia")]
[assembly: AssemblyProduct("ObroRia")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: ComVisible(false)]

// App.CheckSingleInstance builds the single-instance mutex name from this GUID.
[assembly: Guid("5b0f3c2e-8d4a-4e71-9b6c-2f1e7a9d3c48")]
