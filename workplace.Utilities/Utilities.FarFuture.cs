using System;

namespace workplace
{
    public static partial class Utilities
    {
        /// <summary>
        /// The expiry date of something that does not expire (e.g. a desk link's p_ExpirationDate):
        /// 9999-12-31, the last day every supported database stores in a date column.
        /// </summary>
        public static DateTime FarFuture()
        {
            return new DateTime(9999, 12, 31);
        }
    }
}
