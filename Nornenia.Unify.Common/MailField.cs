using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A field of an archived mail (MailBoxDocument) as the search returns it. Values 1..10 are
    /// fixed because the search hit converter addresses some of them by number; None and UNDEFINED
    /// are 0 (no field).
    /// </summary>
    [DataContract]
    public enum MailField
    {
        [EnumMember] None = 0,
        UNDEFINED = 0,
        [EnumMember] MailCheckInDate = 1,
        [EnumMember] MailDocCreateDate = 2,
        [EnumMember] TimeZoneCorrHourMin = 8,
        [EnumMember] TimeZoneCorrHourMax = 9,
        [EnumMember] CheckInDate = 10,
        [EnumMember] BlindRecipienAddress = 20,
        [EnumMember] BodyHtml = 21,
        [EnumMember] BodyPlainText = 22,
        [EnumMember] ChargeName = 23,
        [EnumMember] ConversationSubject = 24,
        [EnumMember] CopyRecipienAddress = 25,
        [EnumMember] DataType = 26,
        [EnumMember] DateSent = 27,
        [EnumMember] Mail_MailCreationDate = 28,
        [EnumMember] Name = 29,
        [EnumMember] RecipienAddress = 30,
        [EnumMember] SenderAddress = 31,
        [EnumMember] SenderName = 32,
        [EnumMember] SenderTitle = 33,
        [EnumMember] Size = 34,
        [EnumMember] Subject = 35,
        [EnumMember] Title = 36,
    }
}
