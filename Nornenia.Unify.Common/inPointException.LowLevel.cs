using System;

namespace Nornenia.Unify.Common
{
    // DataAccess.GetFormatIdByFolderId: a low-level failure
    // with the exception that caused it and the name of the failing operation.
    public partial class inPointException
    {
        public inPointException(string message, Exception innerException, string methodName)
            : this(inPointStatus.LowLevelException, message, null, innerException, methodName)
        {
        }
    }
}
