namespace inPoint.Jobs.Purge
{
    // Used by UnifyWcf's PurgeJobContext.CreateSortExpression.
    public partial class PurgeJobDB
    {
        /// <summary>
        /// One entry of the sort text FetchPurgeRequestItems reads ("Property asc|desc"); the property name is
        /// mapped to its column there.
        /// </summary>
        public string CreateSort(string propertyName, bool descending)
        {
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                return string.Empty;
            }
            return propertyName.Trim() + (descending ? " desc" : " asc");
        }
    }
}
