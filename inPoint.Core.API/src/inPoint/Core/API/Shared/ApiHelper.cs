namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Content types and the "$"-prefixed query options the API understands (the names the swagger
    /// DataQueryOptionsOperationFilter documents).
    /// </summary>
    public static partial class ApiHelper
    {
        public const string ParamPrefix = "$";

        public static class Param
        {
            public const string Summary = ParamPrefix + "summary";
            public const string PageSize = ParamPrefix + "pagesize";
            public const string PageNum = ParamPrefix + "pagenum";
        }

        public static class ContentType
        {
            public const string ApplicationJson = MediaTypeConstants.ApplicationJson;
            public const string HateoasFormat = MediaTypeConstants.ExtensionHateoas;
            public const string TextCalendar = "text/calendar";
            public const string ApplicationIcal = "text/ical";
        }
    }
}
