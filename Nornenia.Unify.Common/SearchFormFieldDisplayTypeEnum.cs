using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// The control a search-form field is shown with; a search attribute that does not come from a search form has
    /// none (UnifyWcf passes (SearchFormFieldDisplayTypeEnum?)null).
    /// </summary>
    [DataContract]
    public enum SearchFormFieldDisplayTypeEnum
    {
        [EnumMember] TextBox = 0,
        [EnumMember] DatePicker = 1,
        [EnumMember] DateRange = 2,
        [EnumMember] ComboBox = 3,
        [EnumMember] CheckBox = 4,
        [EnumMember] NumberBox = 5
    }
}
