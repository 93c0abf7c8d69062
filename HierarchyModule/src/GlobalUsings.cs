// Name bindings for part 007 (C# global using aliases; no first-commit line changes):
// - AuditLogEntry: the audit record that Nornenia.Archive.Audit.NorneniaArchiveConnection.CreateLogEntry
//   returns (Nornenia.Audit.AuditLogEntry); HierarchyManager.cs imports only Nornenia.Archive.Audit.
// - RepositoryNotFoundException: the exception that part 017's RepositoryEntries throws
//   (Nornenia.Loader.RepositoryNotFoundException) and HierarchyManager.cs catches.
global using AuditLogEntry = Nornenia.Audit.AuditLogEntry;
global using RepositoryNotFoundException = Nornenia.Loader.RepositoryNotFoundException;
