// Stands in for the .NET Framework assembly System.DirectoryServices.AccountManagement that Mono lacks:
// same name and version so that code built against the framework binds to it; not strong-named with Microsoft's key.
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.0.0")]
[assembly: AssemblyTitle("System.DirectoryServices.AccountManagement (LDAP stand-in for Mono)")]
