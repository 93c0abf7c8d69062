using System;

namespace Nornenia.WCF
{
    /// <summary>Error codes of the repository admin API of NorneniaWCF; the numbers are the HTTP status codes.</summary>
    public enum POptiAppsErrorCodes
    {
        INVALID_ARGUMENT = 400,
        UNAUTHORIZED = 401,
        NOT_FOUND = 404
    }

    /// <summary>A failure of the repository admin API with its error code.</summary>
    [Serializable]
    public partial class POptiAppsException : Exception
    {
        public POptiAppsException(POptiAppsErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public POptiAppsErrorCodes ErrorCode { get; }
    }

    /// <summary>Resource types of hierarchies as the admin API numbers them (HierarchyInfo.type).</summary>
    public enum ResType
    {
        /// <summary>Document desks: the standard folder/document hierarchies.</summary>
        RES_DOCDESK = (int)HierarchyCommon.HierarchyType.Standard
    }
}
