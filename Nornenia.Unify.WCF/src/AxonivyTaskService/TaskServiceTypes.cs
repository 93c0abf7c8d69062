// Schema types of the Axonivy TaskService (http://addon.ws.ivy.ch/) used by TaskService and TaskServiceClient.
// Operation wrappers are named as known types only; results carry the members the callers read.
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Nornenia.Unify.WCF.AxonivyTaskService
{
    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public abstract partial class compositeObject : INotifyPropertyChanged
    {
        /// <summary>
        /// XmlSerializer ignores events, so subscriptions are never written to or read from the
        /// wire.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only derived schema types can raise the event. The name is passed through as given, and
        /// by INotifyPropertyChanged convention a null or empty name means that all properties
        /// changed.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional operator reads the delegate once. With no subscribers nothing
            // happens, and a handler that unsubscribes between the check and the call cannot cause
            // a NullReferenceException. Handlers run synchronously on the calling thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class nestedObject : compositeObject
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class dateTime : nestedObject
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class ivyNote : compositeObject
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class ivySecurityMember : compositeObject
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class taskSearchCriteria : compositeObject
    {
        /// <summary>
        /// Each application name becomes its own repeated, unqualified involvedApplications element
        /// with no list wrapper. A null array writes no element.
        /// </summary>
        [XmlElement("involvedApplications", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] involvedApplications { get; set; }

        /// <summary>
        /// When this is null the element is left out of the request entirely rather than sent
        /// empty.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string involvedUsername { get; set; }

        /// <summary>
        /// The query is sent as element text, so XmlSerializer escapes characters such as &lt; and
        /// &amp; and the JSON reaches the service unchanged. A null query omits the element.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string jsonQuery { get; set; }
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class wsException
    {
        /// <summary>
        /// As a value type this is always written when the object is serialized. When a reply lacks
        /// the element, the property keeps its prior value.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public int errorCode { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public wsErrorType errorType { get; set; }

        /// <summary>
        /// Pairs with helpTextData the same way userText pairs with userTextData, each as a text
        /// with a separate array of values.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string helpText { get; set; }

        /// <summary>
        /// The array is read from and written as repeated helpTextData elements. Each item carries
        /// an xsi:type for its runtime type, so only types XmlSerializer can map are carried.
        /// </summary>
        [XmlElement("helpTextData", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] helpTextData { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string userText { get; set; }

        [XmlElement("userTextData", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object[] userTextData { get; set; }
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTasksByCriteriaResult
    {
        /// <summary>
        /// Errors and tasks are read independently from repeated elements of the same result, so
        /// one reply can hold both at once.
        /// </summary>
        [XmlElement("errors", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public wsException[] errors { get; set; }

        /// <summary>
        /// One ivyTasks element per task, unqualified and with no wrapping element.
        /// </summary>
        [XmlElement("ivyTasks", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ivyTask[] ivyTasks { get; set; }
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeElapsedTimeStatisticResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeExpiryStatisticResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzePriorityStatisticResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class canUserResumeTaskResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class countTasksByCriteriaResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class createTaskNoteResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class delegateTaskResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findCategoriesResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findGroupTaskCategoriesResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findPersonalTaskCategoriesResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTaskNotesResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findUnassignedTaskCategoriesResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class parkTaskResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class resetTaskResult
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeElapsedTimeStatistic
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeElapsedTimeStatisticResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeExpiryStatistic
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzeExpiryStatisticResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzePriorityStatistic
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class analyzePriorityStatisticResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class canUserResumeTask
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class canUserResumeTaskResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class countTasksByCriteria
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class countTasksByCriteriaResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class createTaskNote
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class createTaskNoteResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class delegateTask
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class delegateTaskResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findCategories
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findCategoriesResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findGroupTaskCategories
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findGroupTaskCategoriesResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findPersonalTaskCategories
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findPersonalTaskCategoriesResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTaskNotes
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTaskNotesResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTasksByCriteria
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findTasksByCriteriaResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findUnassignedTaskCategories
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findUnassignedTaskCategoriesResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class parkTask
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class parkTaskResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class resetTask
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class resetTaskResponse
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class save
    {
    }

    [System.Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class setAdditionalProperty
    {
    }

}
