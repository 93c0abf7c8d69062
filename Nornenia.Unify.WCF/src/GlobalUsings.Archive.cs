// NotAuthorizedException: the archive's access-denied exception (UnifyWcf.20.cs, .29.cs, UnifyWcf_archiveServices-API_.cs),
// named without its namespace as in part 022 (helper s3wcf).
global using NotAuthorizedException = Nornenia.Archive.Exceptions.NotAuthorizedException;
