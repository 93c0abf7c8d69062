// Message contracts and schema types of the Axonivy HSService (http://addon.vendor.example/), written from the
// calls in UnifyWcf (findTasks, findProcesses, listWorkflowStarts, startWorkflow) and Extensions.ConvertAxonNVType.
using System;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Nornenia.Unify.WCF.AxonivyHSService
{
    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class nestedObject
    {
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class nameValueType
    {
        /// <summary>
        /// Unqualified form writes the element without a namespace, although the type itself is in
        /// the service namespace; changing Form changes the XML the service sees.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string name { get; set; }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string value { get; set; }

        /// <summary>
        /// Written as the element "type", next to the name and the string value.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public nvType type { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class wsError
    {
        /// <summary>
        /// One error message that the service reports in a result.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string text { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class hsTask
    {
        /// <summary>
        /// Each hsTask member maps one unqualified child element of the same name; a renamed
        /// property no longer matches the service's XML unless an explicit element name is given.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string activatorName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string applicationName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string caseCreatorUserName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string caseDescription { get; set; }
        /// <summary>
        /// Numeric ids and timestamps are value types, so an element missing from the XML leaves 0
        /// or DateTime.MinValue.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public long caseId { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string caseName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string casePriority { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public DateTime caseStartTimestamp { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string caseState { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string description { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string displayDescriptionTemplate { get; set; }
        /// <summary>
        /// Spelled expiryPriority to match the service's element.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string expiryPriority { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public DateTime expiryTimestamp { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string fullRequestPath { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public long id { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string name { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string priority { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public DateTime startTimeStamp { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string state { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string workerFullName { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string workerUserName { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class taskResult
    {
        /// <summary>
        /// XmlElement on an array gives one repeated "tasks" element per task directly under the
        /// result, with no wrapping list element.
        /// </summary>
        [XmlElement("tasks", Form = XmlSchemaForm.Unqualified)]
        public hsTask[] tasks { get; set; }

        /// <summary>
        /// Errors travel in the same result as the tasks, so one response can hold both tasks and
        /// errors.
        /// </summary>
        [XmlElement("errors", Form = XmlSchemaForm.Unqualified)]
        public wsError[] errors { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class hsProcess
    {
        /// <summary>
        /// The process id is a string, unlike the numeric task id.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string id { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string name { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string displayName { get; set; }
        /// <summary>
        /// Link as the service sends it; it is passed through untouched.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string link { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string description { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.vendor.example/")]
    public partial class processResult
    {
        /// <summary>
        /// Repeated "processes" elements, one per process, with no wrapper element.
        /// </summary>
        [XmlElement("processes", Form = XmlSchemaForm.Unqualified)]
        public hsProcess[] processes { get; set; }

        /// <summary>
        /// Same error shape as in taskResult.
        /// </summary>
        [XmlElement("errors", Form = XmlSchemaForm.Unqualified)]
        public wsError[] errors { get; set; }
    }

    [MessageContract(WrapperName = "listWorkflowStarts", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class listWorkflowStarts
    {
    }

    [MessageContract(WrapperName = "listWorkflowStartsResponse", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class listWorkflowStartsResponse
    {
        /// <summary>
        /// Namespace "" keeps the body element in no namespace inside the wrapper, which is in the
        /// service namespace; the workflows array appears as repeated "workflows" elements.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)]
        [XmlElement("workflows", Form = XmlSchemaForm.Unqualified)]
        public string[] workflows;
    }

    [MessageContract(WrapperName = "startWorkflow", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class startWorkflow
    {
        /// <summary>
        /// Order fixes the element sequence inside the startWorkflow wrapper (0 to 5); reordering
        /// these members changes the message the service receives.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string workflowName;
        [MessageBodyMember(Namespace = "", Order = 1)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string userName;
        [MessageBodyMember(Namespace = "", Order = 2)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string caseName;
        /// <summary>
        /// Each item uri becomes its own "itemUris" element.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 3)] [XmlElement("itemUris", Form = XmlSchemaForm.Unqualified)] public string[] itemUris;
        /// <summary>
        /// Each name/value pair becomes its own "properties" element of type nameValueType.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 4)] [XmlElement("properties", Form = XmlSchemaForm.Unqualified)] public nameValueType[] properties;
        /// <summary>
        /// A single free string, sent last.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 5)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string extendedProperties;
    }

    [MessageContract(WrapperName = "startWorkflowResponse", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class startWorkflowResponse
    {
    }

    [MessageContract(WrapperName = "findProcesses", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class findProcesses
    {
        /// <summary>
        /// The applications to search become repeated "applications" elements, followed by the user
        /// name (Order 1).
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)] [XmlElement("applications", Form = XmlSchemaForm.Unqualified)] public string[] applications;
        [MessageBodyMember(Namespace = "", Order = 1)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string userName;
    }

    [MessageContract(WrapperName = "findProcessesResponse", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class findProcessesResponse
    {
        /// <summary>
        /// The whole processResult, with its processes and errors, arrives as one "result" element.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public processResult result;
    }

    [MessageContract(WrapperName = "findTasks", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class findTasks
    {
        /// <summary>
        /// Same request shape as findProcesses: the applications first, then the user name.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)] [XmlElement("applications", Form = XmlSchemaForm.Unqualified)] public string[] applications;
        [MessageBodyMember(Namespace = "", Order = 1)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public string userName;
    }

    [MessageContract(WrapperName = "findTasksResponse", WrapperNamespace = "http://addon.vendor.example/", IsWrapped = true)]
    public partial class findTasksResponse
    {
        /// <summary>
        /// The whole taskResult arrives as one "result" element.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0)] [XmlElement(Form = XmlSchemaForm.Unqualified)] public taskResult result;
    }

    /// <summary>
    /// SOAP client of the HSService: the operations UnifyWcf calls, unwrapped to their arguments and results.
    /// </summary>
    public partial class HSServiceClient : ClientBase<HSService>, HSService
    {
        /// <summary>
        /// Binding and endpoint address must come from the caller; the client offers no constructor
        /// that reads them from configuration.
        /// </summary>
        public HSServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// These explicit interface members pass each wrapped message straight to the WCF channel;
        /// the public methods below reach them by casting this to HSService, because the unwrapped
        /// overloads share their names.
        /// </summary>
        listWorkflowStartsResponse HSService.listWorkflowStarts(listWorkflowStarts request) => Channel.listWorkflowStarts(request);
        startWorkflowResponse HSService.startWorkflow(startWorkflow request) => Channel.startWorkflow(request);
        findProcessesResponse HSService.findProcesses(findProcesses request) => Channel.findProcesses(request);
        findTasksResponse HSService.findTasks(findTasks request) => Channel.findTasks(request);
        /// <summary>
        /// Async forms of the same operations, also forwarded unchanged; the public unwrapped
        /// methods use only the synchronous ones.
        /// </summary>
        System.Threading.Tasks.Task<listWorkflowStartsResponse> HSService.listWorkflowStartsAsync(listWorkflowStarts request) => Channel.listWorkflowStartsAsync(request);
        System.Threading.Tasks.Task<startWorkflowResponse> HSService.startWorkflowAsync(startWorkflow request) => Channel.startWorkflowAsync(request);
        System.Threading.Tasks.Task<findProcessesResponse> HSService.findProcessesAsync(findProcesses request) => Channel.findProcessesAsync(request);
        System.Threading.Tasks.Task<findTasksResponse> HSService.findTasksAsync(findTasks request) => Channel.findTasksAsync(request);

        /// <summary>
        /// Returns the workflow names the service lists.
        /// </summary>
        public string[] listWorkflowStarts()
        {
            // A response without any "workflows" element gives null, and the ?? turns it into an
            // empty array, so callers always get an array.
            return ((HSService)this).listWorkflowStarts(new listWorkflowStarts()).workflows ?? new string[0];
        }

        /// <summary>
        /// Packs the six arguments into one startWorkflow message in the order the service expects;
        /// the response has no members, so nothing is returned, and channel failures reach the
        /// caller as exceptions.
        /// </summary>
        public void startWorkflow(string workflowName, string userName, string caseName, string[] itemUris, nameValueType[] properties, string extendedProperties)
        {
            ((HSService)this).startWorkflow(new startWorkflow
            {
                workflowName = workflowName,
                userName = userName,
                caseName = caseName,
                itemUris = itemUris,
                properties = properties,
                extendedProperties = extendedProperties
            });
        }

        /// <summary>
        /// Asks for the processes of the given applications for one user.
        /// </summary>
        public processResult findProcesses(string[] applications, string userName)
        {
            // The result is returned as it is read, with no null guard, unlike listWorkflowStarts;
            // callers see its processes and errors arrays.
            return ((HSService)this).findProcesses(new findProcesses { applications = applications, userName = userName }).result;
        }

        /// <summary>
        /// Asks for the tasks of the given applications for one user.
        /// </summary>
        public taskResult findTasks(string[] applications, string userName)
        {
            // Returns the unwrapped taskResult without a null check; callers must look at both
            // tasks and errors.
            return ((HSService)this).findTasks(new findTasks { applications = applications, userName = userName }).result;
        }
    }
}
