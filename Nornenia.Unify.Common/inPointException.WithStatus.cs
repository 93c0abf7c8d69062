using System;

namespace Nornenia.Unify.Common
{
    // NorneniaWCF.ParseNorneniaItemUri: the failure wraps the exception that
    // caused it; the detail is that exception's message.
    public partial class inPointException
    {
        public inPointException(inPointStatus status, string message, Exception innerException, string methodName)
            : this(status, message, null, innerException, methodName)
        {
        }
    }
}
