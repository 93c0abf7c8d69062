// Name bindings of the hierarchy module (C# global using aliases):
// - AuditLogEntry: the audit record that Nornenia.Archive.Audit.NorneniaArchiveConnection.CreateLogEntry
//   returns (Nornenia.Audit.AuditLogEntry); HierarchyManager.cs imports only Nornenia.Archive.Audit.
// - RepositoryNotFoundException: the exception that RepositoryEntries (Nornenia.Common) throws
//   (Nornenia.Loader.RepositoryNotFoundException) and HierarchyManager.cs catches.
global using AuditLogEntry = Nornenia.Audit.AuditLogEntry;
global using RepositoryNotFoundException = Nornenia.Loader.RepositoryNotFoundException;
