// Stand-in for the DocExchange WCF service, which is not part of this project: a small working
// replacement that keeps accounts from a file and documents and keys in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DocExchange.ComClient.ServiceLinks;
using DocExchange.Common;
using DocExchange.Common.DataTypes;
using DocExchange.DataContracts;

namespace DocExchange.ServiceStub
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DocExchangeService : IDocExchangeService
    {
        class StoredDocument
        {
            public NetDocument Doc;
            public string SenderINN;
            public bool Loaded;
            public string TakerDocId;
        }

        readonly Dictionary<string, OrganizationAddress> accounts = new Dictionary<string, OrganizationAddress>();
        readonly Dictionary<string, string> publicKeys = new Dictionary<string, string>();
        readonly List<StoredDocument> documents = new List<StoredDocument>();

        /// <summary>
        /// Accounts file: one "login;password;INN;organization name" a line.
        /// </summary>
        public DocExchangeService(string accountsFile)
        {
            foreach (var line in File.ReadAllLines(accountsFile).Where(l => l.Trim().Length > 0))
            {
                var parts = line.Split(';');
                accounts[CryptoUtils.GenerateAuth(parts[0], parts[1])] =
                    new OrganizationAddress { INN = parts[2].Trim(), Name = parts[3].Trim() };
            }
        }

        public static ServiceHost Host(string url, string accountsFile)
        {
            BasicHttpBinding binding;
            EndpointAddress endPoint;
            WCFConfigurator.CreateWCFConfigBasicHTTP(out binding, out endPoint, url);
            var host = new ServiceHost(new DocExchangeService(accountsFile), new Uri(url));
            host.AddServiceEndpoint(typeof(IDocExchangeService), binding, "");
            host.Open();
            return host;
        }

        static OperationResult Ok()
        {
            return new OperationResult { Success = true, Comment = "OK" };
        }

        static OperationResult Fail(string comment)
        {
            return new OperationResult { Success = false, Comment = comment };
        }

        OrganizationAddress Caller(string auth, out OperationResult result)
        {
            OrganizationAddress org = null;
            result = auth != null && accounts.TryGetValue(auth, out org) ? Ok() : Fail("Неизвестный пользователь");
            return org;
        }

        StoredDocument Find(OrganizationAddress caller, string id, out OperationResult result)
        {
            var stored = documents.FirstOrDefault(d => d.Doc.Id == id
                && (d.SenderINN == caller.INN || (d.Doc.To != null && d.Doc.To.INN == caller.INN)));
            result = stored != null ? Ok() : Fail("Документ не найден: " + id);
            return stored;
        }

        public OperationResult Test(string auth)
        {
            OperationResult result;
            Caller(auth, out result);
            return result;
        }

        public LoginResult Login(out OperationResult result, string auth, string configurationName)
        {
            var caller = Caller(auth, out result);
            return caller == null ? null : new LoginResult { Organization = caller };
        }

        public OrganizationAddress[] FindOrganization(out OperationResult result, string auth, string inn, string name)
        {
            if (Caller(auth, out result) == null)
                return null;
            return accounts.Values
                .Where(o => string.IsNullOrEmpty(inn) || o.INN == inn)
                .Where(o => string.IsNullOrEmpty(name) || o.Name.Contains(name))
                .ToArray();
        }

        public OperationResult SendPublicKey(string auth, string key)
        {
            OperationResult result;
            var caller = Caller(auth, out result);
            if (caller != null)
                publicKeys[caller.INN] = key;
            return result;
        }

        public OperationResult GetPublicKey(out string key, string auth, OrganizationAddress from)
        {
            key = null;
            OperationResult result;
            if (Caller(auth, out result) == null)
                return result;
            if (from == null || from.INN == null || !publicKeys.TryGetValue(from.INN, out key))
                return Fail("Нет публичного ключа организации " + from);
            return result;
        }

        public OperationResult SendDocument(string auth, NetDocument doc)
        {
            OperationResult result;
            var caller = Caller(auth, out result);
            if (caller == null)
                return result;
            if (string.IsNullOrEmpty(doc.Id))
                doc.Id = Guid.NewGuid().ToString();
            documents.RemoveAll(d => d.Doc.Id == doc.Id && d.SenderINN == caller.INN);
            documents.Add(new StoredDocument { Doc = doc, SenderINN = caller.INN });
            return result;
        }

        NetDocument[] Select(Func<StoredDocument, bool> party, string type, DateTime start, DateTime end, bool onlyNew)
        {
            return documents
                .Where(party)
                .Where(d => d.Doc.Status != (int)DocumentStatus.NotSended)
                .Where(d => string.IsNullOrEmpty(type) || d.Doc.DocType == type)
                .Where(d => d.Doc.DateStamp >= start && d.Doc.DateStamp <= end)
                .Where(d => !onlyNew || !d.Loaded)
                .Select(d => d.Doc)
                .ToArray();
        }

        public NetDocument[] GetDocuments(out OperationResult result, string auth, string type, DateTime StartPeriodDate, DateTime EndPeriodDate, bool onlyNew)
        {
            var caller = Caller(auth, out result);
            if (caller == null)
                return null;
            return Select(d => d.Doc.To != null && d.Doc.To.INN == caller.INN, type, StartPeriodDate, EndPeriodDate, onlyNew);
        }

        public NetDocument[] GetMyDocuments(out OperationResult result, string auth, string type, DateTime StartPeriodDate, DateTime EndPeriodDate, bool onlyNew)
        {
            var caller = Caller(auth, out result);
            if (caller == null)
                return null;
            return Select(d => d.SenderINN == caller.INN, type, StartPeriodDate, EndPeriodDate, onlyNew);
        }

        public string GetDocument(out OperationResult result, string auth, Guid id)
        {
            var caller = Caller(auth, out result);
            if (caller == null)
                return null;
            var stored = Find(caller, id.ToString(), out result);
            return stored == null ? null : stored.Doc.Data;
        }

        public OperationResult SetStatus(string auth, string id, int status)
        {
            OperationResult result;
            var caller = Caller(auth, out result);
            var stored = caller == null ? null : Find(caller, id, out result);
            if (stored != null)
                stored.Doc.Status = (int)DocumentStatusConverter.ValidateAndConvertForSender(status);
            return result;
        }

        public OperationResult SetLoaded(string auth, string id, int status, string takerDocId)
        {
            OperationResult result;
            var caller = Caller(auth, out result);
            var stored = caller == null ? null : Find(caller, id, out result);
            if (stored != null)
            {
                stored.Doc.Status = status;
                stored.TakerDocId = takerDocId;
                stored.Loaded = true;
            }
            return result;
        }

        public DocStateLocal[] GetDocumentsStatus(out OperationResult result, string auth, string[] docs)
        {
            var caller = Caller(auth, out result);
            if (caller == null)
                return null;
            return docs.Select(id =>
            {
                var stored = documents.LastOrDefault(d => d.Doc.ClientId == id && d.SenderINN == caller.INN);
                return stored == null
                    ? new DocStateLocal { Id = id, State = (int)DocumentStatus.NotSended }
                    : new DocStateLocal { Id = id, State = stored.Doc.Status, HashCode = stored.Doc.HashCode };
            }).ToArray();
        }
    }
}
