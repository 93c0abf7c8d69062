using System.Collections.Generic;

namespace Nornenia.WCF
{
    /// <summary>Numbers of the messages of <see cref="NorneniaMessages"/> that the code names.</summary>
    public enum MessageCode
    {
        InvalidItemUri = 1001
    }

    /// <summary>
    /// Texts of the service's numbered messages (security and user operations of NorneniaWCF): the
    /// numbered texts by number, and the named texts as constants. An unknown number gives "Message n".
    /// </summary>
    public static class NorneniaMessages
    {
        public const string E38649_ONLY_ROOT_USER_CAN_DELETE_USERS = "Only the root user can delete users.";
        public const string E40105_OPERATION_IS_NOT_ALLOWED = "This operation is not allowed.";
        public const string E40281_THIS_OPERATION_IS_NOT_ALLOWED_FOR_NON_ROOT_USERS = "This operation is not allowed for non-root users.";
        public const string E40465_CURRENTLY_ONLY_ROOT_USERS_CAN_CLEAR_ALL_USER_DATA = "Currently only root users can clear all user data.";
        public const string E40611_DISABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS = "Disabling users is only possible for root users.";
        public const string E40712_ENABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS = "Enabling users is only possible for root users.";

        private static readonly Dictionary<int, string> Messages = new Dictionary<int, string>
        {
            { (int)MessageCode.InvalidItemUri, "Invalid item URI." },
            { 1051, "Only a NORNENIA office administrator has the security right to perform this operation!" },
            { 1623, "Only a NORNENIA office administrator has the security right to perform this operation!" },
            { 1818, "Security rule based on primary record can not change the security!" },
            { 1852, "Item Security Rule can be assigned only to folders!" },
            { 1853, "Item Security Rule can not be assigned to or removed from shares!" },
            { 1854, "Item Security Rule can be removed only from folders!" },
        };

        public static string GetMessage(int number)
        {
            string text;
            return Messages.TryGetValue(number, out text) ? text : "Message " + number;
        }
    }
}
