// Names that the service's files use for types of the framework projects (one line each, for every file
// of the project):
// - NotAuthorizedException: the access-denied exception of the archive API (Nornenia.Archive.Exceptions);
//   most files use it without importing that namespace.
// - NorneniaWCFfaultInfo: the fault detail of the service, which the contract declares as inPointFault
//   ([FaultContract(typeof(inPointFault))]); CreateFault returns FaultException<inPointFault>.
global using NotAuthorizedException = Nornenia.Archive.Exceptions.NotAuthorizedException;
global using NorneniaWCFfaultInfo = Nornenia.Unify.Common.inPointFault;
// - DiscoveryResponse: IdentityModel 4's name for it is DiscoveryDocumentResponse (AuthHelper reads IsError,
//   Exception, Issuer, KeySet of it).
global using DiscoveryResponse = IdentityModel.Client.DiscoveryDocumentResponse;
