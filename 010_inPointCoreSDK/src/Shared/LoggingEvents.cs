namespace inPoint.Core.SDK.Shared
{
    public enum LoggingEvents
    {
        /// <summary>
        /// Numeric values become logged event ids; keep them stable, grouped by hundreds per area
        /// such as items, login and license.
        /// </summary>
        UNKNOWN = 0,
        NOTALLOWED = 10,
        ARGUMENTERROR = 20,

        inPointException = 30,
        inPointCustomException = 40,

        GET_ITEM = 1000,
        INSERT_ITEM = 1100,
        UPDATE_ITEM = 1200,
        DELETE_ITEM = 1300,
        
        LOGIN_NOTFOUND = 5100,
        LOGIN_NOTALLOWED = 5101,
        LOGIN_AUTHERROR = 5102,
        
        LICENSE_INVALID = 5200,
        LICENSE_INVALIDCOMPUTER = 5201,
        LICENSE_EXPIRED = 5202
    }
}
