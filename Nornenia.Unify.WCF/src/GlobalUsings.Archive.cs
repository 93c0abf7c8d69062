// NotAuthorizedException: the archive's access-denied exception, named without its namespace
// (UnifyWcf's settings, global-site and jobs-queue operations), as NorneniaWCF names it.
global using NotAuthorizedException = Nornenia.Archive.Exceptions.NotAuthorizedException;
