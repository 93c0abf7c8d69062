// Message contracts of the Axonivy TaskService SOAP client (Messages.TaskServiceClient): one request and one
// response per operation, written from the client's calls. Element names follow the operation and its
// arguments (arg0, arg1, ... in the order the client fills them).
using System.ServiceModel;
using Nornenia.Unify.WCF.AxonivyTaskService;

namespace Messages
{
    [MessageContract(WrapperName = "analyzePriorityStatistic", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class AnalyzePriorityStatisticRequest
    {
        /// <summary>
        /// Wire names come from Name and Order, never from the C# field name. This field travels as
        /// the unqualified child "arg0" inside the wrapper element, which sits in the addon
        /// namespace. Renaming the field is harmless; changing Name or Order moves the value to
        /// another server argument.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// The server takes its arguments by position, so Order 1 must stay paired with "arg1".
        /// Swapping the orders of JsonQuery and UserName would hand the query text to the user name
        /// argument without any serializer error.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
        /// <summary>
        /// With XmlElement on an array, each item becomes its own "arg2" element, with no enclosing
        /// list element. For example, Apps = {"a", "b"} gives
        /// &lt;arg2&gt;a&lt;/arg2&gt;&lt;arg2&gt;b&lt;/arg2&gt;. A null or empty array sends no
        /// arg2 element at all.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "analyzePriorityStatisticResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class AnalyzePriorityStatisticResponseBody
    {
        /// <summary>
        /// The response wrapper carries exactly one "result" child. Its type is the generated
        /// result class of the AxonivyTaskService reference, so the shape of the returned data is
        /// defined there, not here.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public analyzePriorityStatisticResult Result;
    }

    [MessageContract(WrapperName = "createTaskNote", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CreateTaskNoteRequest
    {
        /// <summary>
        /// Under XmlSerializer, a null string emits no "arg0" element at all, because the attribute
        /// does not set IsNullable. The server then sees the argument as missing rather than empty.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string User;
        /// <summary>
        /// Message goes second ("arg1"), between the user and the numeric id. This order differs
        /// from ParkTaskRequest, where the user is also arg1 but a bool comes first.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Message;
        /// <summary>
        /// A long is a value type, so "arg2" is always written. If the caller never sets Id, the
        /// server receives 0, not an absent argument.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long Id;
    }

    [MessageContract(WrapperName = "createTaskNoteResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CreateTaskNoteResponseBody
    {
        /// <summary>
        /// The C# class is named ...ResponseBody, but only WrapperName "createTaskNoteResponse" has
        /// to match the reply element for WCF to bind it.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public createTaskNoteResult Result;
    }

    [MessageContract(WrapperName = "parkTask", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ParkTaskRequest
    {
        /// <summary>
        /// A bool is always serialized, so an unset Flag is sent as false. Its meaning is given by
        /// the server operation, not by this contract.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Flag;
        /// <summary>
        /// User is the only reference-typed argument here. Leaving it null drops "arg1" from the
        /// message while arg0 and arg2 are still sent.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string User;
        /// <summary>
        /// The task id is the last argument, "arg2", and is sent as 0 when not set.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
    }

    [MessageContract(WrapperName = "parkTaskResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ParkTaskResult
    {
        /// <summary>
        /// The class name ParkTaskResult differs from the generated type parkTaskResult only by
        /// case. Inside this namespace both names resolve, so check which one is meant before
        /// moving either type.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public parkTaskResult Result;
    }

    [MessageContract(WrapperName = "findGroupTaskCategories", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class GroupTaskCategoriesRequest
    {
        /// <summary>
        /// In the category lookups, the locale is argument 0. The query, user and application list
        /// follow at 1, 2 and 3.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Locale;
        /// <summary>
        /// The JSON query is sent as a plain string. The contract neither parses nor validates it,
        /// so malformed JSON reaches the server unchanged.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// Being a string, a null UserName omits "arg2". The next member still keeps its own name
        /// "arg3", because names are fixed per field and are not renumbered.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
        /// <summary>
        /// Each application name is repeated as an "arg3" element. An empty array therefore looks
        /// the same on the wire as a null one.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3, Name = "arg3")]
        [System.Xml.Serialization.XmlElement("arg3", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "findGroupTaskCategoriesResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class GroupTaskCategoriesResult
    {
        /// <summary>
        /// The reply of findGroupTaskCategories unwraps into this single result field.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findGroupTaskCategoriesResult Result;
    }

    [MessageContract(WrapperName = "analyzeExpiryStatistic", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ExpiryStatisticRequest
    {
        /// <summary>
        /// The same argument layout as AnalyzePriorityStatisticRequest (query, user, apps as arg0
        /// to arg2). Only the wrapper name selects which statistic the server computes.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// A null user name leaves out "arg1".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
        /// <summary>
        /// This is the flat repeated "arg2" list of application names. No items means no element.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "analyzeExpiryStatisticResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ExpiryStatisticResult
    {
        /// <summary>
        /// The result element of analyzeExpiryStatisticResponse binds here. A reply with another
        /// wrapper name would not match this contract.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public analyzeExpiryStatisticResult Result;
    }

    [MessageContract(WrapperName = "setAdditionalProperty", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class SetAdditionalPropertyRequest
    {
        /// <summary>
        /// The first argument is a string holding XML text. The serializer escapes it as character
        /// data, for example "&lt;a/&gt;" travels as "&amp;lt;a/&amp;gt;", so it is not embedded as
        /// child elements.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Xml;
        /// <summary>
        /// The second argument, "arg1", is a string, and it is omitted when null.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Token;
        /// <summary>
        /// The task id goes last, as "arg2", and is always sent.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
    }

    [MessageContract(WrapperName = "setAdditionalPropertyResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class SetAdditionalPropertyResult
    {
        /// <summary>
        /// This reply has no "result" element, only a repeated "errors" element of wsException.
        /// When the server returns no errors, no element arrives, so callers should treat null and
        /// empty alike.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "errors")]
        [System.Xml.Serialization.XmlElement("errors", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public wsException[] Errors;
    }

    [MessageContract(WrapperName = "findPersonalTaskCategories", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class PersonalTaskCategoriesRequest
    {
        /// <summary>
        /// Argument 0 of the personal category lookup. The layout is the same as the group and
        /// all-category requests.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Locale;
        /// <summary>
        /// JsonQuery travels as argument 1.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// The user name travels as argument 2.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
        /// <summary>
        /// Application names travel as a repeated "arg3".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3, Name = "arg3")]
        [System.Xml.Serialization.XmlElement("arg3", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "findPersonalTaskCategoriesResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class PersonalTaskCategoriesResult
    {
        /// <summary>
        /// Unwraps the single result of findPersonalTaskCategoriesResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findPersonalTaskCategoriesResult Result;
    }

    [MessageContract(WrapperName = "findCategories", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CategoriesRequest
    {
        /// <summary>
        /// The locale of findCategories, argument 0.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Locale;
        /// <summary>
        /// The query string, argument 1.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// The user name, argument 2. A null value is left out of the message.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
        /// <summary>
        /// Application names, sent flat as repeated "arg3" elements.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3, Name = "arg3")]
        [System.Xml.Serialization.XmlElement("arg3", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "findCategoriesResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CategoriesResult
    {
        /// <summary>
        /// Holds the result of findCategoriesResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findCategoriesResult Result;
    }

    [MessageContract(WrapperName = "resetTask", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ResetTaskRequest
    {
        /// <summary>
        /// Same shape as the park request (bool, string, long), but the string here is named Token.
        /// Both requests still travel as plain "arg1".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Flag;
        /// <summary>
        /// A null Token omits "arg1".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Token;
        /// <summary>
        /// The task id to act on, always sent as "arg2".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
    }

    [MessageContract(WrapperName = "resetTaskResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ResetTaskResult
    {
        /// <summary>
        /// Holds the result of resetTaskResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public resetTaskResult Result;
    }

    [MessageContract(WrapperName = "delegateTask", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class DelegateTaskRequest
    {
        /// <summary>
        /// The bool argument, sent as false when not set.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Flag;
        /// <summary>
        /// The representative is a complex ivySecurityMember, serialized as the child elements of
        /// "arg1" according to its generated class. A null value sends no arg1.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ivySecurityMember Representative;
        /// <summary>
        /// The task id, "arg2".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
    }

    [MessageContract(WrapperName = "delegateTaskResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class DelegateTaskResult
    {
        /// <summary>
        /// Holds the result of delegateTaskResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public delegateTaskResult Result;
    }

    [MessageContract(WrapperName = "findUnassignedTaskCategories", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class UnassignedTaskCategoriesRequest
    {
        /// <summary>
        /// Unlike the other category lookups, this request has no user name argument. Locale, query
        /// and apps are therefore arg0, arg1 and arg2.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Locale;
        /// <summary>
        /// The query string, "arg1".
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string JsonQuery;
        /// <summary>
        /// Here the application list is "arg2", not "arg3". Copying the field from another category
        /// request without changing Name and Order would shift it.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "findUnassignedTaskCategoriesResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class UnassignedTaskCategoriesResult
    {
        /// <summary>
        /// Holds the result of findUnassignedTaskCategoriesResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findUnassignedTaskCategoriesResult Result;
    }

    [MessageContract(WrapperName = "analyzeElapsedTimeStatistic", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class AnalyzeElapsedTimeStatisticRequest
    {
        /// <summary>
        /// This statistic takes only two arguments: a single application string first, then the
        /// list.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Application;
        /// <summary>
        /// Repeated "arg1" elements hold the application list. It is sent next to the single
        /// Application value, not instead of it.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] Apps;
    }

    [MessageContract(WrapperName = "analyzeElapsedTimeStatisticResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class AnalyzeElapsedTimeStatisticResponse
    {
        /// <summary>
        /// Holds the result of analyzeElapsedTimeStatisticResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public analyzeElapsedTimeStatisticResult Result;
    }

    [MessageContract(WrapperName = "findTaskNotes", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class FindTaskNotesRequest
    {
        /// <summary>
        /// The only argument of findTaskNotes, a task id that is always sent.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
    }

    [MessageContract(WrapperName = "findTaskNotesResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class FindTaskNotesResponse
    {
        /// <summary>
        /// Holds the result of findTaskNotesResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findTaskNotesResult Result;
    }

    [MessageContract(WrapperName = "save", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class SaveRequest
    {
        /// <summary>
        /// The whole task is sent as the complex "arg0", serialized from the generated ivyTask
        /// class. A null task sends an empty wrapper.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ivyTask Task;
    }

    [MessageContract(WrapperName = "saveResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class SaveResponse
    {
        /// <summary>
        /// As with setAdditionalProperty, the reply carries only repeated "errors" elements, with
        /// no result value. An absent element means the server listed no errors.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "errors")]
        [System.Xml.Serialization.XmlElement("errors", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public wsException[] Errors;
    }

    [MessageContract(WrapperName = "findTasksByCriteria", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class FindTasksByCriteriaRequest
    {
        /// <summary>
        /// The bool argument comes before the paging values.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool Flag;
        /// <summary>
        /// The page index is sent as a plain int, and 0 when not set. The contract does not fix
        /// whether counting starts at 0 or 1.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int PageIndex;
        /// <summary>
        /// The page size is sent as a plain int. The contract applies no limit or check, so 0 or a
        /// negative value goes to the server as given.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")]
        [System.Xml.Serialization.XmlElement("arg2", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int PageSize;
        /// <summary>
        /// The search criteria, the last argument "arg3". The same criteria type is used by
        /// CountTasksByCriteriaRequest, so a count and a page can be built from one object.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3, Name = "arg3")]
        [System.Xml.Serialization.XmlElement("arg3", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public taskSearchCriteria Criteria;
    }

    [MessageContract(WrapperName = "findTasksByCriteriaResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class TasksByCriteriaResult
    {
        /// <summary>
        /// Holds the result of findTasksByCriteriaResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public findTasksByCriteriaResult Result;
    }

    [MessageContract(WrapperName = "canUserResumeTask", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CanUserResumeTaskRequest
    {
        /// <summary>
        /// Here the task id comes first, "arg0", and the user second, the reverse of the note and
        /// park requests.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long TaskId;
        /// <summary>
        /// The user name, "arg1", which is omitted when null.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")]
        [System.Xml.Serialization.XmlElement("arg1", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string UserName;
    }

    [MessageContract(WrapperName = "canUserResumeTaskResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CanUserResumeTaskResponse
    {
        /// <summary>
        /// Holds the result of canUserResumeTaskResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public canUserResumeTaskResult Result;
    }

    [MessageContract(WrapperName = "countTasksByCriteria", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CountTasksByCriteriaRequest
    {
        /// <summary>
        /// The only argument, the search criteria, without the flag and paging arguments of the
        /// find request.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")]
        [System.Xml.Serialization.XmlElement("arg0", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public taskSearchCriteria Criteria;
    }

    [MessageContract(WrapperName = "countTasksByCriteriaResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class CountTasksByCriteriaResponse
    {
        /// <summary>
        /// Holds the result of countTasksByCriteriaResponse.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")]
        [System.Xml.Serialization.XmlElement("result", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public countTasksByCriteriaResult Result;
    }

}
