namespace Nornenia.Unify.WCF.AxonivyHSService {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://addon.vendor.example/", ConfigurationName="AxonivyHSService.HSService")]
    public interface HSService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(string), Action="", Name="TechnicalException", Namespace="ch.ivyteam.ivy.webservice.process")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="workflows")]
        listWorkflowStartsResponse listWorkflowStarts(listWorkflowStarts request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(nestedObject))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(string), Action="", Name="TechnicalException", Namespace="ch.ivyteam.ivy.webservice.process")]
        startWorkflowResponse startWorkflow(startWorkflow request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(nestedObject))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(string), Action="", Name="TechnicalException", Namespace="ch.ivyteam.ivy.webservice.process")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="result")]
        findProcessesResponse findProcesses(findProcesses request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(nestedObject))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.FaultContractAttribute(typeof(string), Action="", Name="TechnicalException", Namespace="ch.ivyteam.ivy.webservice.process")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="result")]
        findTasksResponse findTasks(findTasks request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<listWorkflowStartsResponse> listWorkflowStartsAsync(listWorkflowStarts request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<startWorkflowResponse> startWorkflowAsync(startWorkflow request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<findProcessesResponse> findProcessesAsync(findProcesses request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<findTasksResponse> findTasksAsync(findTasks request);
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://addon.vendor.example/")]
    public enum nvType {

        STRING,

        DATETIME,

        DECIMAL,

        LONG,

        INT,

        DOUBLE,

        BINARYBASE64,
    }
}
