// Message contracts, schema types and the SOAP client of the Axonivy ProcessStartService (http://addon.ws.ivy.ch/),
// written from UnifyWcf's Workflow list (findProcessesStartsByCriteria).
using System;
using System.ServiceModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using Nornenia.Unify.WCF.AxonivyProcessStartService;

namespace Nornenia.Unify.WCF.AxonivyProcessStartService
{
    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class nestedObject
    {
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class dateTime : nestedObject
    {
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findProcessesStartsByCriteria
    {
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class findProcessesStartsByCriteriaResponse
    {
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class processSearchCriteria
    {
        /// <summary>
        /// Each entry is written as its own repeated involvedApplications element directly inside
        /// the criteria element, with no wrapping list element. The elements are unqualified, so
        /// they carry no namespace even though the type sits in the addon namespace.
        /// </summary>
        [XmlElement("involvedApplications", Form = XmlSchemaForm.Unqualified)]
        public string[] involvedApplications { get; set; }

        /// <summary>
        /// A null username is left out of the message, because XmlSerializer omits null reference
        /// members that are not marked nullable.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string involvedUsername { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class processStart
    {
        /// <summary>
        /// These fields are matched by unqualified element name when a reply is read. An element
        /// that the reply leaves out is never assigned to its property.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string id { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string name { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string startLink { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string description { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string fullRequestPath { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class wsException
    {
        /// <summary>
        /// The reply's error number. It is a value type, so a reply without this element does not
        /// set it.
        /// </summary>
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public int errorCode { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public wsErrorType errorType { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string helpText { get; set; }
        /// <summary>
        /// Each item is written with an xsi:type naming its runtime type, so only types
        /// XmlSerializer can map can be sent.
        /// </summary>
        [XmlElement("helpTextData", Form = XmlSchemaForm.Unqualified)] public object[] helpTextData { get; set; }
        [XmlElement(Form = XmlSchemaForm.Unqualified)] public string userText { get; set; }
        [XmlElement("userTextData", Form = XmlSchemaForm.Unqualified)] public object[] userTextData { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "http://addon.ws.ivy.ch/")]
    public partial class processStartsResult
    {
        /// <summary>
        /// Both arrays are read from repeated sibling elements of the result, so one reply may
        /// carry errors and process starts together.
        /// </summary>
        [XmlElement("errors", Form = XmlSchemaForm.Unqualified)]
        public wsException[] errors { get; set; }

        [XmlElement("processStarts", Form = XmlSchemaForm.Unqualified)]
        public processStart[] processStarts { get; set; }
    }
}

namespace Messages
{
    [MessageContract(WrapperName = "findProcessesStartsByCriteria", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ProcessStartsCriteria
    {
        /// <summary>
        /// The body parts go inside a findProcessesStartsByCriteria wrapper in the addon namespace.
        /// On the wire they are the unqualified elements arg0, arg1 and arg2, in the order the
        /// Order values set. Renaming a field does not change the wire name, but changing Name or
        /// Order does.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "arg0")] [XmlElement("arg0", Form = XmlSchemaForm.Unqualified)] public bool LoadDetails;
        [MessageBodyMember(Namespace = "", Order = 1, Name = "arg1")] [XmlElement("arg1", Form = XmlSchemaForm.Unqualified)] public string Locale;
        [MessageBodyMember(Namespace = "", Order = 2, Name = "arg2")] [XmlElement("arg2", Form = XmlSchemaForm.Unqualified)] public processSearchCriteria SearchCriteria;
    }

    [MessageContract(WrapperName = "findProcessesStartsByCriteriaResponse", WrapperNamespace = "http://addon.ws.ivy.ch/", IsWrapped = true)]
    public partial class ProcessStartsByCriteriaResult
    {
        /// <summary>
        /// The single part of the findProcessesStartsByCriteriaResponse wrapper. The unwrapped
        /// overload of the client returns this field.
        /// </summary>
        [MessageBodyMember(Namespace = "", Order = 0, Name = "result")] [XmlElement("result", Form = XmlSchemaForm.Unqualified)] public processStartsResult Result;
    }

    /// <summary>
    /// SOAP client of the ProcessStartService (UnifyWcf names it PSSClient).
    /// </summary>
    internal partial class HsServiceChannelFactory : ClientBase<ProcessStartService>, ProcessStartService
    {
        /// <summary>
        /// The binding and endpoint both come from the caller, so no configuration section is read.
        /// ClientBase builds its channel factory from exactly these two values.
        /// </summary>
        public HsServiceChannelFactory(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// This forwards the whole request message to the WCF channel proxy, which ClientBase
        /// creates on first use of Channel. Because the implementation is explicit, the public
        /// surface of the class shows only the unwrapped overload below.
        /// </summary>
        ProcessStartsByCriteriaResult ProcessStartService.findProcessesStartsByCriteria(ProcessStartsCriteria request) => Channel.findProcessesStartsByCriteria(request);
        /// <summary>
        /// The async form hands back the response message itself, so the caller unwraps its Result
        /// field.
        /// </summary>
        System.Threading.Tasks.Task<ProcessStartsByCriteriaResult> ProcessStartService.findProcessesStartsByCriteriaAsync(ProcessStartsCriteria request) => Channel.findProcessesStartsByCriteriaAsync(request);

        /// <summary>
        /// All three arguments are copied unchanged into the request message as arg0 to arg2.
        /// </summary>
        public processStartsResult findProcessesStartsByCriteria(bool loadDetails, string locale, processSearchCriteria searchCriteria)
        {
            // The cast is needed because the explicit interface member cannot be reached through
            // this. The trailing .Result is the Result field of the response message, not
            // Task.Result, and the call blocks until the reply arrives. Transport failures and
            // SOAP faults come out as exceptions, while errors that the service reports in its
            // reply arrive in Result.errors.
            return ((ProcessStartService)this).findProcessesStartsByCriteria(new ProcessStartsCriteria
            {
                LoadDetails = loadDetails,
                Locale = locale,
                SearchCriteria = searchCriteria
            }).Result;
        }
    }
}
