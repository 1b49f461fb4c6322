namespace DocExchange.ComClient.ServiceLinks
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DocExchangeServiceClient : ClientBase<IDocExchangeService>, IDocExchangeService
    {
        
        public DocExchangeServiceClient()
        {
        }
        
        public DocExchangeServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public DocExchangeServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DocExchangeServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public DocExchangeServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public global::DocExchange.DataContracts.OperationResult SendDocument(string auth, global::DocExchange.DataContracts.NetDocument doc)
        {
            return base.Channel.SendDocument(auth, doc);
        }
        
        public global::DocExchange.DataContracts.NetDocument[] GetDocuments(out global::DocExchange.DataContracts.OperationResult result, string auth, string type, System.DateTime StartPeriodDate, System.DateTime EndPeriodDate, bool onlyNew)
        {
            return base.Channel.GetDocuments(out result, auth, type, StartPeriodDate, EndPeriodDate, onlyNew);
        }
        
        public string GetDocument(out global::DocExchange.DataContracts.OperationResult result, string auth, System.Guid id)
        {
            return base.Channel.GetDocument(out result, auth, id);
        }
        
        public global::DocExchange.DataContracts.OperationResult SendPublicKey(string auth, string key)
        {
            return base.Channel.SendPublicKey(auth, key);
        }
        
        public global::DocExchange.DataContracts.OperationResult GetPublicKey(out string key, string auth, global::DocExchange.DataContracts.OrganizationAddress from)
        {
            return base.Channel.GetPublicKey(out key, auth, from);
        }
        
        public global::DocExchange.DataContracts.OperationResult SetStatus(string auth, string id, int status)
        {
            return base.Channel.SetStatus(auth, id, status);
        }
        
        public global::DocExchange.DataContracts.DocStateLocal[] GetDocumentsStatus(out global::DocExchange.DataContracts.OperationResult result, string auth, string[] docs)
        {
            return base.Channel.GetDocumentsStatus(out result, auth, docs);
        }
        
        public global::DocExchange.DataContracts.OperationResult SetLoaded(string auth, string id, int status, string takerDocId)
        {
            return base.Channel.SetLoaded(auth, id, status, takerDocId);
        }
        
        public global::DocExchange.DataContracts.NetDocument[] GetMyDocuments(out global::DocExchange.DataContracts.OperationResult result, string auth, string type, System.DateTime StartPeriodDate, System.DateTime EndPeriodDate, bool onlyNew)
        {
            return base.Channel.GetMyDocuments(out result, auth, type, StartPeriodDate, EndPeriodDate, onlyNew);
        }
        
        public global::DocExchange.DataContracts.OperationResult Test(string auth)
        {
            return base.Channel.Test(auth);
        }
        
        public global::DocExchange.DataContracts.OrganizationAddress[] FindOrganization(out global::DocExchange.DataContracts.OperationResult result, string auth, string inn, string name)
        {
            return base.Channel.FindOrganization(out result, auth, inn, name);
        }
        
        public global::DocExchange.DataContracts.LoginResult Login(out global::DocExchange.DataContracts.OperationResult result, string auth, string configurationName)
        {
            return base.Channel.Login(out result, auth, configurationName);
        }

        
    }
}
