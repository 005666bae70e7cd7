using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ObroRia.Tests")]
