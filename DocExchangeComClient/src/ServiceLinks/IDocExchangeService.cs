namespace DocExchange.ComClient.ServiceLinks
{
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

using DocExchange;

using System.ServiceModel;

    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceLinks.IDocExchangeService")]
    public interface IDocExchangeService
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/SendDocument", ReplyAction="http://tempuri.org/IDocExchangeService/SendDocumentResponse")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="result")]
        DocExchange.DataContracts.OperationResult SendDocument(string auth, DocExchange.DataContracts.NetDocument doc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/GetDocuments", ReplyAction="http://tempuri.org/IDocExchangeService/GetDocumentsResponse")]
        DocExchange.DataContracts.NetDocument[] GetDocuments(out DocExchange.DataContracts.OperationResult result, string auth, string type, System.DateTime StartPeriodDate, System.DateTime EndPeriodDate, bool onlyNew);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/GetDocument", ReplyAction="http://tempuri.org/IDocExchangeService/GetDocumentResponse")]
        string GetDocument(out DocExchange.DataContracts.OperationResult result, string auth, System.Guid id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/SendPublicKey", ReplyAction="http://tempuri.org/IDocExchangeService/SendPublicKeyResponse")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="result")]
        DocExchange.DataContracts.OperationResult SendPublicKey(string auth, string key);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/GetPublicKey", ReplyAction="http://tempuri.org/IDocExchangeService/GetPublicKeyResponse")]
        DocExchange.DataContracts.OperationResult GetPublicKey(out string key, string auth, DocExchange.DataContracts.OrganizationAddress from);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/SetStatus", ReplyAction="http://tempuri.org/IDocExchangeService/SetStatusResponse")]
        DocExchange.DataContracts.OperationResult SetStatus(string auth, string id, int status);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/GetDocumentsStatus", ReplyAction="http://tempuri.org/IDocExchangeService/GetDocumentsStatusResponse")]
        DocExchange.DataContracts.DocStateLocal[] GetDocumentsStatus(out DocExchange.DataContracts.OperationResult result, string auth, string[] docs);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/SetLoaded", ReplyAction="http://tempuri.org/IDocExchangeService/SetLoadedResponse")]
        DocExchange.DataContracts.OperationResult SetLoaded(string auth, string id, int status, string takerDocId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/GetMyDocuments", ReplyAction="http://tempuri.org/IDocExchangeService/GetMyDocumentsResponse")]
        DocExchange.DataContracts.NetDocument[] GetMyDocuments(out DocExchange.DataContracts.OperationResult result, string auth, string type, System.DateTime StartPeriodDate, System.DateTime EndPeriodDate, bool onlyNew);

        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/Test", ReplyAction="http://tempuri.org/IDocExchangeService/TestResponse")]
        DocExchange.DataContracts.OperationResult Test(string auth);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/FindOrganization", ReplyAction="http://tempuri.org/IDocExchangeService/FindOrganizationResponse")]
        DocExchange.DataContracts.OrganizationAddress[] FindOrganization(out DocExchange.DataContracts.OperationResult result, string auth, string inn, string name);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDocExchangeService/Login", ReplyAction="http://tempuri.org/IDocExchangeService/LoginResponse")]
        DocExchange.DataContracts.LoginResult Login(out DocExchange.DataContracts.OperationResult result, string auth, string configurationName);
    }
}
