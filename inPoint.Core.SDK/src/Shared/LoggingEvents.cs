/*
 * Enumerates the event codes shared by log calls and ApiException. Extensions.Id turns each number
 * into an EventId, so changing a value changes what logs and exceptions report.
 */
namespace inPoint.Core.SDK.Shared
{
    public enum LoggingEvents
    {
        /// <summary>
        /// UNKNOWN is the default EventId of ApiException.
        /// </summary>
        UNKNOWN = 0,
        NOTALLOWED = 10,
        ARGUMENTERROR = 20,

        inPointException = 30,
        inPointCustomException = 40,

        /// <summary>
        /// Item operations are spaced by 100: get 1000, insert 1100, update 1200, delete 1300. The
        /// patch helpers default to UPDATE_ITEM.
        /// </summary>
        GET_ITEM = 1000,
        INSERT_ITEM = 1100,
        UPDATE_ITEM = 1200,
        DELETE_ITEM = 1300,
        
        /// <summary>
        /// Login codes start at 5100 and license codes at 5200, each numbered in sequence.
        /// </summary>
        LOGIN_NOTFOUND = 5100,
        LOGIN_NOTALLOWED = 5101,
        LOGIN_AUTHERROR = 5102,
        
        LICENSE_INVALID = 5200,
        LICENSE_INVALIDCOMPUTER = 5201,
        LICENSE_EXPIRED = 5202,

        // Names the core API (inPoint.Core.API) logs with; appended, existing values unchanged.
        DataException = 6000,
        API_EXCEPTION = 6001,
        AUTHENTICATION = 6002,
        ApiAuthorization = 6003,
        ApiGeneralOperations = 6004,
        ApiInput = 6005,
        ApiVerbUpdate = 6006,
        BadRequest = 6007,
        CORE_CREATE_ITEM_WARNING = 6008,
        CORE_GET_ITEM_WARNING = 6009,
        CORE_UPDATE_ITEM_WARNING = 6010,
        ControllerFunctionStarted = 6011,
        Creation = 6012,
        /// <summary>
        /// DELETE, Delete and DeleteItem are separate members with the numbers 6013, 6015 and 6016.
        /// Because the enum name becomes the EventId name, letter case matters when filtering logs.
        /// </summary>
        DELETE = 6013,
        Default = 6014,
        Delete = 6015,
        DeleteItem = 6016,
        ERROR_PATCHING_RESOURCE = 6017,
        ERROR_SAVE = 6018,
        ERROR_VALIDATION = 6019,
        FolderTemplates = 6020,
        Forbidden = 6021,
        General = 6022,
        GeneralRequestError = 6023,
        Get = 6024,
        GetItem = 6025,
        GetItems = 6026,
        INFO_RESOURCE_TO_PATCH_NOT_FOUND = 6027,
        INSERT = 6028,
        INVALID_LOGIC = 6029,
        InsertItem = 6030,
        LIST = 6031,
        LIST_ITEMS = 6032,
        LOGINFO = 6033,
        OPERATION_STARTED = 6034,
        Post = 6035,
        SERVICE_NOTHING_FOUND_ERROR = 6036,
        UPDATE = 6037,
        UnExpected = 6038,
        Unauthorized = 6039,
        Undefined = 6040,
        Update = 6041,
        UpdateItem = 6042,
        Validation = 6043,
        WcfService = 6044,
        /// <summary>
        /// The log group events start a separate block at 6100.
        /// </summary>
        LogGroupId = 6100,
        LogGroupCreate = 6101,
        LogGroupUpdate = 6102,
        LogGroupDelete = 6103,
        TenantAdminApiUpdateForbiddenId = 6104
    }
}
