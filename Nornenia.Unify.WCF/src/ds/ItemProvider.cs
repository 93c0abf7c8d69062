using System.Configuration;

namespace ds
{
    /// <summary>Settings of the item provider (Extensions.GetCachedOrCreate).</summary>
    public static class ItemProvider
    {
        private const int DefaultNorneniaWCFCacheDurationMinutes = 5;

        /// <summary>
        /// Minutes a value read through NorneniaWCF stays in the memory cache: appSetting
        /// "NorneniaWCFCacheDurationMinutes", 5 when it is missing or not a positive number.
        /// </summary>
        public static int NorneniaWCFCacheDurationMinutes
        {
            get
            {
                int minutes;
                string value = ConfigurationManager.AppSettings["NorneniaWCFCacheDurationMinutes"];
                return int.TryParse(value, out minutes) && minutes > 0 ? minutes : DefaultNorneniaWCFCacheDurationMinutes;
            }
        }
    }
}
