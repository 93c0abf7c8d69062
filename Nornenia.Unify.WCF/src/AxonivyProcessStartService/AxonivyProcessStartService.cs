namespace Nornenia.Unify.WCF.AxonivyProcessStartService {
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3190.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://addon.ws.ivy.ch/")]
    public enum wsErrorType {
        
        INFO,
        
        WARNING,
        
        ERROR,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://addon.ws.ivy.ch/", ConfigurationName="AxonivyProcessStartService.ProcessStartService")]
    internal interface ProcessStartService {
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(findProcessesStartsByCriteria))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(dateTime))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(nestedObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(findProcessesStartsByCriteriaResponse))]
        [System.ServiceModel.FaultContractAttribute(typeof(string), Action="", Name="TechnicalException", Namespace="ch.ivyteam.ivy.webservice.process")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="result")]
        global::Messages.ProcessStartsByCriteriaResult findProcessesStartsByCriteria(global::Messages.ProcessStartsCriteria request);
        
        [System.ServiceModel.OperationContractAttribute(Action="", ReplyAction="*")]
        System.Threading.Tasks.Task<global::Messages.ProcessStartsByCriteriaResult> findProcessesStartsByCriteriaAsync(global::Messages.ProcessStartsCriteria request);
    }
}
