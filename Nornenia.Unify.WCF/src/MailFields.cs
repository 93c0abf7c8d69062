namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Localization ids (area SystemLocalizationGroups.MAIL, "mail") of the captions of the mail fields,
    /// by field name (ElementFormatManager.GetLocalizedMailFieldSettings looks MailField.ToString() up
    /// here): the id is the MailField value. No member for "no field" (0), which is never localized.
    /// </summary>
    internal enum MailFields
    {
        MailCheckInDate = 1,
        MailDocCreateDate = 2,
        TimeZoneCorrHourMin = 8,
        TimeZoneCorrHourMax = 9,
        CheckInDate = 10,
        BlindRecipienAddress = 20,
        BodyHtml = 21,
        BodyPlainText = 22,
        ChargeName = 23,
        ConversationSubject = 24,
        CopyRecipienAddress = 25,
        DataType = 26,
        DateSent = 27,
        Mail_MailCreationDate = 28,
        Name = 29,
        RecipienAddress = 30,
        SenderAddress = 31,
        SenderName = 32,
        SenderTitle = 33,
        Size = 34,
        Subject = 35,
        Title = 36,
    }
}
