using System.Reflection;

[assembly: AssemblyVersion("1.0.5199.33036")]
