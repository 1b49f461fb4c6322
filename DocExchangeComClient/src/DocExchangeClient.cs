/*
 * Wraps a WCF document-exchange service and a local repository behind one COM-visible class, so a
 * host application can send, save, fetch and track documents and keep mappings between remote and
 * local nomenclature and counterparts. Connect must run first: it derives AuthCode from UserName
 * and Password, sets up log4net on its first successful pass, opens the local repository and
 * builds a new service proxy with a CryptoKeyAdapter bound to it. Server calls then go through
 * TestConnect, which retries and reconnects, pass AuthCode, and hand the returned OperationResult
 * to Thrown before using the data. Outgoing documents are encrypted and mapped from local to
 * remote analogs, and incoming ones are decrypted and mapped back. Analog and counterpart methods
 * pass straight through to Repository.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.IO;
using System.ServiceModel.Security;
using System.Reflection;
using System.Windows.Forms;
using log4net.Config;
using HeadLine.SharpComponent;
using System.Threading;

using DocExchange.Common;
using DocExchange.DataContracts;
using DocExchange.ComClient.Core;
using DocExchange.ComClient.ServiceLinks;
using DocExchange.ComClient.Documents;

namespace DocExchange.ComClient
{
    /// <summary>
    /// AutoDual generates a dual COM class interface, so COM clients can reach the public members
    /// both late-bound through IDispatch and early-bound by vtable; changing public signatures or
    /// their order changes that interface.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
    public class DocExchangeClient : Main
    {
        /// <summary>
        /// Service proxy, replaced on each Connect and set to null by Disconnect; the
        /// server-calling methods dereference it, so they need a successful Connect first.
        /// </summary>
        public DocExchangeServiceClient client;
        /// <summary>
        /// Holds keys and does document encryption; it is built with the current client, so Connect
        /// recreates it each time the proxy is replaced.
        /// </summary>
        private CryptoKeyAdapter CryptoAdapter;
        /// <summary>
        /// Created from the assembly's .config file on the first configured Connect and disposed in
        /// Dispose.
        /// </summary>
        private AlternateAppConfig configLoader;
        /// <summary>
        /// Becomes true only once log4net has been configured and its file appender redirected;
        /// while false, each Connect repeats the logging setup.
        /// </summary>
        private bool log = false;

        /// <summary>
        /// Логин
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Пароль
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Путь к каталогу с локальный базой
        /// </summary>
        public string DbFolder { get; set; }

        /// <summary>
        /// Код авторизации
        /// </summary>
        public string AuthCode { get; private set; }

        /// <summary>
        /// Путь к сервису обмена документами
        /// </summary>
        public string Url { get; set; }

        public void Connect()
        {
            // подключаем обработчик исключений формы.
            Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
            // Removing the handler before adding it keeps repeated Connect calls from attaching it
            // more than once.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);
            try
            {

                // A null or empty Url falls back to the built-in service address, and that value
                // stays in Url for later calls.
                if (string.IsNullOrEmpty(Url))
                {
                    Url = "http://exchange.service.example/DocExchange.WCFService.DocExchangeService.svc";
                }
                // AuthCode is recomputed on every Connect, so changing UserName or Password takes
                // effect only after reconnecting.
                AuthCode = CryptoUtils.GenerateAuth(UserName, Password);

                // The first branch runs until logging is set up; afterwards each reconnect takes
                // the else branch and closes the repository so it can be reopened below.
                if (!this.log)
                {
                    // Turns off the HTTP 100-Continue handshake for the whole process, so requests
                    // send their body without waiting for the server's interim reply.
                    System.Net.ServicePointManager.Expect100Continue = false;

                    // определяем путь к папке пользователя
                    string pathbase = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Per-user folder under the application data directory; it receives
                    // client.log.
                    string path = Path.Combine(pathbase, "DocExchange");

                    //создаем каталог
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    //устанвливаем настройки
                    string configLocation = Assembly.GetAssembly(typeof(DocExchangeClient)).Location + ".config";
                    // The configuration file is the client assembly's path plus ".config", and
                    // log4net is read from it.
                    Console.WriteLine(configLocation);
                    XmlConfigurator.Configure(new FileInfo(configLocation));

                    configLoader = new AlternateAppConfig(configLocation);

                    //настроиваем логгер для сервера
                    var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
                    var hrt = hierarchy.Root;

                    // Only an appender named "FileAppender" on the root logger is redirected; any
                    // other layout leaves log false and shows a warning instead.
                    var fileAppender = hrt.GetAppender("FileAppender") as log4net.Appender.FileAppender;
                    if (fileAppender == null)
                    {
                        MessageBox.Show(@"Не правильный файл конфигурации приложения. Нет настроек log4net");
                    }
                    else
                    {
                        // Points the file appender at client.log in the per-user folder, whatever
                        // path the config file names.
                        fileAppender.File = Path.Combine(path, "client.log");

                        //пишем в лог информацию о том что он запустился
                        LogAdapter.LogError("logger inicialized");
                        log = true;
                    }
                }
                else
                {
                    // On reconnect the open repository is closed first, because SetDbPath and Open
                    // follow.
                    Repository.Close();
                }

                try
                {
                    //открываем локальную базу данных
                    Repository.SetDbPath(DbFolder);
                    // DbFolder is overwritten with the folder of the path the repository actually
                    // resolved, so callers can read back where the database lives.
                    DbFolder = Path.GetDirectoryName(Repository.DbPath);
                    LogAdapter.LogDebug("setting db path {0}", DbFolder);
                    Repository.Open();
                }
                catch (Exception ex)
                {
                    LogAdapter.LogError(ex);
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                // Any setup or repository failure is shown to the user and rethrown, and the proxy
                // below is then not created.
                MessageBox.Show(ex.ToString());
                throw ex;
            }

            try
            {
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                // Same remove-then-add pattern as for ThreadException, so reconnecting never
                // duplicates the unhandled-exception logger.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // An earlier proxy is closed before being replaced; if Close fails it is aborted
                // so its channel is released anyway.
                if (client != null)
                {
                    try
                    {
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        LogAdapter.LogError("Не удалось отсоединить клинкта. ex:\n\r{0}", ex.ToString());
                        client.Abort();
                    }
                }
                #region server connection
                BasicHttpBinding b;
                EndpointAddress ep;
                // WCFConfigurator builds the HTTP binding and endpoint for Url into b and ep.
                WCFConfigurator.CreateWCFConfigBasicHTTP(out b, out ep, Url);

                client = new DocExchangeServiceClient(b, ep);
                // The service certificate is accepted only if it chains to a trusted root.
                client.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                CryptoAdapter = new CryptoKeyAdapter(this, client);
                #endregion
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Не удалось создать соединение. ex:\n\r{0}", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Logs exceptions raised on the Windows Forms UI thread.
        /// </summary>
        void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogAdapter.LogError(e.Exception, "TreadException");
        }

        /// <summary>
        /// Logs exceptions nothing else caught; logging does not stop the process from ending.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            LogAdapter.LogError("UnhandledException: {0}", e.ExceptionObject);
        }

        /// <summary>
        /// Each close swallows its own error, so a faulted proxy cannot keep the repository open;
        /// afterwards server calls need a new Connect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                client.Close();
            }
            catch { }
            client = null;
            try
            {
                Repository.Close();
            }
            catch { }
        }

        void ConfigureEndPoint()
        {
            EndpointAddress newep = new EndpointAddress("http://web1.example/DocExchange.WCFService.DocExchangeService.svc");
        }

        /// <summary>
        /// Each cleanup step has its own try block, so one failure (for example a null client
        /// before any Connect) does not skip the rest, and base.Dispose always runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Application.ThreadException -= new ThreadExceptionEventHandler(Application_ThreadException);
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                try
                {
                    client.Close();
                }
                catch { }
                try
                {
                    Repository.Close();
                }
                catch { }
                try
                {
                    configLoader.Dispose();
                }
                catch { }
                try
                {
                    log4net.LogManager.Shutdown();
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One round trip: asks the server to check AuthCode, writes its comment to the console and
        /// passes the result to Thrown.
        /// </summary>
        public void TestConnectReal()
        {
            var res = client.Test(AuthCode);
            Console.WriteLine(res.Comment);
            res.Thrown();
        }
        /// <summary>
        /// Makes up to 15 attempts at TestConnectReal with a 10 ms pause between them, returning on
        /// the first success.
        /// </summary>
        public void TestConnect()
        {
            int tryCount = 15;
            while (tryCount > 0)
            {
                tryCount--;
                try
                {
                    TestConnectReal();
                    return;
                }
                catch (Exception ex)
                {
                    LogAdapter.LogError(ex);
                    // Example: the 15th failure takes tryCount from 1 to 0, so it is logged and
                    // rethrown with no further sleep.
                    if (tryCount <= 0)
                    {
                        throw ex;
                    }
                    // A faulted WCF channel cannot be reused, so Connect builds a fresh proxy (and
                    // reopens the repository) before the next attempt; other failures retry the
                    // same proxy.
                    if (client.State == CommunicationState.Faulted)
                        Connect();
                }
                Thread.Sleep(10);                
            }
            return;
        }

        #region private/public key
        /// <summary>
        /// Key operations delegate to CryptoAdapter and rethrow failures with a readable message,
        /// keeping the original as the inner exception.
        /// </summary>
        public void ImportPrivateKey(string key)
        {
            try
            {
                CryptoAdapter.ImportPrivateKey(key);
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Не удалось загрузить приватный ключ. EX:\r\n{0}", ex.ToString());
                throw new Exception("Не удалось загрузить приватный ключ", ex);
            }
        }

        public string ExportPrivateKey()
        {
            try
            {
                return CryptoAdapter.GetPrivateKey();
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Не удалось экспортировать приватный ключ. EX:\r\n{0}", ex.ToString());
                throw new Exception("Не удалось экспортировать приватный ключ", ex);
            }
        }

        public void GeneratePrivateKey()
        {
            try
            {
                CryptoAdapter.CreateNewPrivateKey();
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Не удалось создать новый приватный ключ шифорования. EX:\r\n{0}", ex.ToString());
                throw new Exception("Не удалось создать новый приватный ключ шифорования", ex);
            }
        }
        /// <summary>
        /// Unlike the other key methods, any error counts as having no usable key: it is logged and
        /// false is returned.
        /// </summary>
        public bool HavePrivateKey()
        {
            try
            {
                return CryptoAdapter.ValidatePrivateKey();
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Не удалось проверить наличие приватного ключа. EX:\r\n{0}", ex.ToString());
                return false;
            }
        }

        #endregion
        #region CryptoKeys cache opertions

        /// <summary>
        /// Удалить устаревшие (не востребованные) ключи шифорания
        /// </summary>
        /// <returns></returns>
        public int ClearPublicKeyCache()
        {
            try
            {
                // Returns the count that ClearCache reports.
                return CryptoAdapter.ClearCache();
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Ошибка при очистке кэша публичных ключей. EX:\r\n{0}", ex.ToString());
                throw ex;
            }
        }

        #endregion

        #region Nomeclatures analogs

        #region Analogs

        /// <summary>
        /// Analogs are keyed by the partner's INN plus the remote id and remote unit name.
        /// </summary>
        public NomenclatureAnalog GetAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            return Repository.Instance.GetAnalog(inn, idRemoute, unitNameRemoute);
        }

        public bool HaveAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            return Repository.Instance.HaveAnalog(inn, idRemoute, unitNameRemoute);
        }

        /// <summary>
        /// Looks up by the local id and local unit name instead of the remote pair.
        /// </summary>
        public bool HaveAnalogLocal(string inn, string idLocal, string unitNameLocal)
        {
            return Repository.Instance.HaveAnalogLocal(inn, idLocal, unitNameLocal);
        }

        public bool HaveRecordAnalog(string inn, string idLocal, string unitNameLocal)
        {
            return Repository.Instance.HaveRecordAnalog(inn, idLocal, unitNameLocal);
        }

        public void AddAnalog(string inn, string idRemoute, string unitNameRemoute, string idLocal, string unitNameLocal, string NameRemoute)
        {
            // Refuses a duplicate key (inn, idRemoute, unitNameRemoute) before adding;
            // SavePriceList calls the repository directly and skips this check.
            if (Repository.Instance.HaveAnalog(inn, idRemoute, unitNameRemoute))
                throw new Exception(string.Format("Аналог, id = {0} уже добавлен!", idRemoute));
            Repository.Instance.AddAnalog(inn, idRemoute, unitNameRemoute, idLocal, unitNameLocal, NameRemoute);
        }

        public NomenclatureAnalog[] GetAnalogsByINN(string inn)
        {
            return Repository.Instance.GetAnalogsByINN(inn);
        }

        public void DeleteAnalog(string inn, string idRemoute, string unitNameRemoute)
        {
            Repository.Instance.DeleteAnalog(inn, idRemoute, unitNameRemoute);
        }

        public string[] GetAllINN()
        {
            return Repository.Instance.GetAllINN();
        }

        public void UpdateAnalog(NomenclatureAnalog item)
        {
            Repository.Instance.UpdateAnalog(item);
        }

        public void SaveOrUpadateAnalog(NomenclatureAnalog item)
        {
            Repository.Instance.SaveOrUpadateAnalog(item);
        }

        #endregion


        /// <summary>
        /// Gives callers a blank NomenclatureAnalog to fill and pass to UpdateAnalog or
        /// SaveOrUpadateAnalog.
        /// </summary>
        public NomenclatureAnalog CreateEmptyAnalog()
        {
            return new NomenclatureAnalog();
        }

        #endregion

        #region Documents operation

        /// <summary>
        /// Same as GetDocuments, with the array wrapped in an ArrayWraper.
        /// </summary>
        public ArrayWraper GetDocuments7(string type, bool onlyNew, DateTime StartPeriodDate, DateTime EndPeriodDate)
        {
            return ArrayWraper.FromArray(GetDocuments(type, onlyNew, StartPeriodDate, EndPeriodDate));
        }

        /// <summary>
        /// Lists documents addressed to this user for the given type and period; onlyNew goes to
        /// the server as the last argument.
        /// </summary>
        public NetDocument[] GetDocuments(string type, bool onlyNew, DateTime StartPeriodDate, DateTime EndPeriodDate)
        {
            try
            {
                TestConnect();
                OperationResult res = null;
                NetDocument[] docs = client.GetDocuments(out res, AuthCode, type, StartPeriodDate, EndPeriodDate, onlyNew);
                res.Thrown();

                foreach (var doc in docs)
                {
                    // Incoming documents come from a counterpart to our organization, so From is
                    // mapped through counterpart analogs and To through organization analogs.
                    doc.From = Repository.Instance.ReplaceRemouteToLocalAnalogConterpart(doc.From);
                    doc.To = Repository.Instance.ReplaceRemouteToLocalAnalogOrganization(doc.To);
                }

                return docs.ToArray();
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in GetDocuments: {0}", ex.ToString());
                throw ex;
            }
        }

        public ArrayWraper GetMyDocuments7(string type, bool onlyNew, DateTime StartPeriodDate, DateTime EndPeriodDate)
        {
            return ArrayWraper.FromArray(GetMyDocuments(type, onlyNew, StartPeriodDate, EndPeriodDate));
        }

        public NetDocument[] GetMyDocuments(string type, bool onlyNew, DateTime StartPeriodDate, DateTime EndPeriodDate)
        {
            try
            {
                // Documents this user sent are returned as the server gives them, with no analog
                // mapping.
                TestConnect();
                OperationResult res = null;
                NetDocument[] mydocs = client.GetMyDocuments(out res, AuthCode, type, StartPeriodDate, EndPeriodDate, onlyNew);
                res.Thrown();
                return mydocs.ToArray();
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in GetMyDocuments: {0}", ex.ToString());
                throw ex;
            }
        }

        public BaseDocument GetDocument(NetDocument netDoc)
        {
            try
            {
                // Data is fetched only when the list call did not already include it; the Id must
                // be a valid Guid string or new Guid throws.
                if (string.IsNullOrEmpty(netDoc.Data))
                {
                    TestConnect();
                    OperationResult res = null;
                    LogAdapter.LogDebug("client: {0}", client.State.ToString());
                    netDoc.Data = client.GetDocument(out res, AuthCode, new Guid(netDoc.Id));
                    res.Thrown();
                }
                // This overload decrypts straight into a BaseDocument and, unlike the string
                // overload, leaves From and To as they came.
                var doc = CryptoAdapter.DecryptDocument(netDoc);
                doc.sender = this;
                return doc;
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in GetDocument: {0}", ex.ToString());
                throw ex;
            }
        }

        public BaseDocument GetDocument(string id)
        {
            try
            {
                TestConnect();
                OperationResult res = null;
                LogAdapter.LogDebug("client: {0}", client.State.ToString());
                var DecryptedDoc = client.GetDocument(out res, AuthCode, new Guid(id));
                res.Thrown();

                // Here decryption yields XML text that is then deserialized into a BaseDocument
                // and mapped to local analogs.
                DecryptedDoc = CryptoAdapter.DecryptDocument(DecryptedDoc);

                LogAdapter.LogDebug("Получен и расшифрован документ: {0}", DecryptedDoc);
                var doc = SerializeUtils.ObjectFromXml<BaseDocument>(DecryptedDoc);
                doc.sender = this;
                doc.From = Repository.Instance.ReplaceRemouteToLocalAnalogConterpart(doc.From);
                doc.To = Repository.Instance.ReplaceRemouteToLocalAnalogOrganization(doc.To);

                return doc;
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in GetDocument: {0}", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Создает новый документ
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public BaseDocument CreateDocument(string type)
        {
            // The accepted strings match the class names, which is also what SendDocument writes
            // to DocType; any other value returns null.
            switch (type)
            {
                case "SaleDocument":
                    return new SaleDocument(this);
                case "SaleInvoice":
                    return new SaleInvoice(this);
                case "SaleOrder":
                    return new SaleOrder(this);
                case "PriceList":
                    return new PriceList(this);
                case "PriceListWeb":
                    return new PriceListWeb(this);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Устанавливает документ как обработанный (ретранслируемого)
        /// </summary>
        /// <param name="baseDocument"></param>
        /// <param name="localId"></param>
        public void SetProcessedRemoute(NetDocument baseDocument, string localId)
        {
            // Marks a received document as processed on the server via SetLoaded, recording the
            // caller's localId with it.
            try
            {
                TestConnect();
                LogAdapter.LogDebug("localId : {0}", localId);
                client.SetLoaded(AuthCode, baseDocument.Id, (int)DocExchangeState.Processed, localId);
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in SetProcessedRemoute: {0} client: {1}", ex.ToString(), client.State.ToString());
                // Non-connection errors are replaced by a generic message; the original details
                // are only in the log.
                throw new Exception("Не удалось установить документ как обработанный");
            }
        }

        /// <summary>
        /// Устанавливает документ как отправленный
        /// </summary>
        /// <param name="baseDocument"></param>
        public void SetSendedRemoute(NetDocument baseDocument)
        {
            try
            {
                TestConnect();
                client.SetStatus(AuthCode, baseDocument.Id, (int)DocExchangeState.Sended);
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in SetSendedRemoute: {0} client: {1}", ex.ToString(), client.State.ToString());
                throw new Exception("Не удалось установить документ как отправленный");
            }
        }

        /// <summary>
        /// Устанавливает статус документа
        /// </summary>
        /// <param name="baseDocument"></param>
        /// <param name="status"></param>
        public void SetDocumentStatus(NetDocument baseDocument, int status)
        {
            // Any integer status is forwarded unchecked; SetSendedRemoute is the same call with
            // the Sended value.
            try
            {
                TestConnect();
                client.SetStatus(AuthCode, baseDocument.Id, status);
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in SetSendedRemoute: {0} client: {1}", ex.ToString(), client.State.ToString());
                throw new Exception("Не удалось установить документ как отправленный");
            }
        }
        #endregion

        #region price operation

        public void SavePriceList(PriceList price)
        {

            // Each product row becomes an analog keyed by the seller's INN, the nomenclature id
            // and unit name, with empty local fields to be filled later.
            foreach (var row in price.Products)
            {
                try
                {
                    Repository.Instance.AddAnalog(
                        price.From.INN,
                        row.Nomenclature.Id,
                         row.Unit.Name,
                        string.Empty,
                        string.Empty,
                        row.Nomenclature.Name);
                }
                catch (RepositoryException ex)
                {
                    // Rows added before a failing row stay in the repository; the loop stops at
                    // the first RepositoryException.
                    LogAdapter.LogError("Не удалось сохранить прайс-лист. Ex:\r\n{0}", ex.ToString());
                    throw new Exception("Не удалось сохранить прайс-лист");
                }
            }
        }
        #endregion

        #region conterparts analogs

        /// <summary>
        /// Counterpart and organization analogs share one store; isOrganization chooses which kind
        /// is read or written.
        /// </summary>
        public OrganizationAddress GetConterpartAnalog(OrganizationAddress conterpart, bool isOrganization)
        {
            return Repository.Instance.GetConterpartAnalog(conterpart, isOrganization);
        }

        public bool HaveRecordConterpartAnalog(OrganizationAddress conterpart, bool isOrganization)
        {
            return Repository.Instance.HaveRecordRemouteAdress(conterpart, isOrganization);
        }

        public bool HaveRemoteConterpartAnalog(OrganizationAddress conterpart, bool isOrganization)
        {
            return Repository.Instance.HaveRemoteConterpartAnalog(conterpart, isOrganization);
        }

        public bool HaveLocalConterpartAnalog(string url, bool isOrganization)
        {
            return Repository.Instance.HaveLocalConterpartAnalog(url, isOrganization);
        }

        public void AddOrUpdateConterpartAnalog(OrganizationAddress melmelixConterpart, string localConterpart, string nameRemoute, string innRemoute, bool isOrganization)
        {
            Repository.Instance.AddOrUpdateConterpartAnalog(melmelixConterpart, localConterpart, nameRemoute, innRemoute, isOrganization);
        }

        public void AddOrUpdateConterpartRecord(ConterpartAnalog row, string data, string nameRemoute, string innRemoute, bool isOrganization)
        {
            try
            {
                Repository.Instance.AddOrUpdateConterpartRecord(row, data, nameRemoute, innRemoute, isOrganization);
            }
            catch(Exception ex)
            {
                LogAdapter.LogError(ex);
                throw ex;
            }
        }

        public ConterpartAnalog[] GetConterpartAnalogs(bool onlyEmpty, bool isOrganization)
        {
            return Repository.Instance.GetConterpartAnalogs(onlyEmpty, isOrganization);
        }

        public void DeleteConterpart(ConterpartAnalog conterpart, bool isOrganization)
        {
            Repository.Instance.DeleteConterpart(conterpart, isOrganization);
        }

        #endregion

        #region sending documents
        /// <summary>
        /// Отправляет документ
        /// </summary>
        /// <param name="doc"></param>
        public void SendDocument(BaseDocument doc)
        {
            #region preload
            try
            {
                // A document without Id is rejected before any server call, since Id becomes
                // ClientId and is later marked processed locally.
                if (string.IsNullOrEmpty(doc.Id))
                    throw new Exception("Не указан Id исходяшего документа");
            #endregion

                TestConnect();
            
                #region dirty
                // Status starts as Sended; the Format set here is converted between the two enum
                // types by its integer value.
                NetDocument netdoc = new NetDocument
                    {
                        ClientId = doc.Id,
                        DateStamp = doc.Date,
                        DocType = doc.GetType().Name,
                        TakerParentDocId = doc.TakerParentDocId,
                        SenderParentDocId = doc.SenderParentDocId,
                        Status = (int)DocExchangeState.Sended,
                        HashCode = doc.GetHash(),
                        Number = doc.Number,
                        Format = (DocExchange.DataContracts.NetDocumentFormat)(int)NetDocumentFormat.Doc25
                    };
                #endregion

                // AutoOverideAnalogs defaults to false, so From and To go out unchanged unless the
                // caller enables mapping to remote analogs.
                if (AutoOverideAnalogs)
                {
                    netdoc.From = Repository.Instance.ReplaceLocalToRemouteAnalogOrganization(doc.From);
                    netdoc.To = Repository.Instance.ReplaceLocalToRemouteAnalogConterpart(doc.To);
                }
                else
                {
                    netdoc.From = doc.From;
                    netdoc.To = doc.To;
                }

                // PriceListWeb is encrypted in format Doc27; every other document type uses Doc25.
                var format = NetDocumentFormat.Doc27;
                if (!(doc is PriceListWeb))
                {
                    format = NetDocumentFormat.Doc25;
                }

                CryptoAdapter.EncryptDocument(doc, netdoc, format);
                
                #region dirty
                var res = client.SendDocument(AuthCode, netdoc);
                LogAdapter.LogDebug(netdoc.Sign);
                res.Thrown();
                #endregion

                // The local document is marked processed only after the server result passed
                // Thrown, so a failed send leaves it unmarked.
                SetlocalDocIsProcessed(doc.Id);
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in SendDocument: {0}", ex.ToString());
                throw ex;
            }
        }

        /// <summary>
        /// Сохраняет документ (не отправляет)
        /// </summary>
        /// <param name="doc"></param>
        public void SaveDocument(BaseDocument doc)
        {
            try
            {
                TestConnect();
                var data = SerializeUtils.ObjectToXml(doc);

                #region dirty
                // A draft is stored on the server with Draft status under Id rather than ClientId,
                // and its parties are always mapped to remote analogs regardless of
                // AutoOverideAnalogs.
                var xml = new NetDocument
                {
                    Id = doc.Id,
                    Data = data,
                    DateStamp = doc.Date,
                    From = Repository.Instance.ReplaceLocalToRemouteAnalogOrganization(doc.From),
                    To = Repository.Instance.ReplaceLocalToRemouteAnalogConterpart(doc.To),
                    DocType = doc.GetType().Name,
                    TakerParentDocId = doc.TakerParentDocId,
                    SenderParentDocId = doc.SenderParentDocId,
                    Status = (int)DocExchangeState.Draft,
                    HashCode = doc.GetHash()
                };
                #endregion
                // Drafts use format Doc7 and are not marked processed locally afterwards.
                CryptoAdapter.EncryptDocument(doc, xml, NetDocumentFormat.Doc7);
                LogAdapter.LogDebug("Зашифрован документ: {0}", xml.Data);

                var res = client.SendDocument(AuthCode, xml);
                res.Thrown();
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in SaveDocument: {0}", ex.ToString());
                throw ex;
            }
        }
        #endregion

        #region document status

        /// <summary>
        /// Builds one state per requested id, asking the server only about documents the local
        /// repository records as sent.
        /// </summary>
        public DocStateLocal[] GetStates(GuidArray documents)
        {
            try
            {
                TestConnect();
                List<DocStateLocal> docStatesList = new List<DocStateLocal>();
                List<string> docsguidToGetServerState = new List<string>();

                foreach (var doc in documents.Data)
                {
                    if (LocalDocumentIsSended(doc))
                    {
                        docsguidToGetServerState.Add(doc);
                        docStatesList.Add(new DocStateLocal { Id = doc });
                    }
                    else
                    {
                        // Ids never sent locally are reported as Draft without a server query.
                        docStatesList.Add(new DocStateLocal { Id = doc, State = (int)DocExchangeState.Draft });
                    }
                }
                OperationResult res = null;
                // The request still goes out when no id qualifies, with an empty array.
                var stateArray = client.GetDocumentsStatus(out res, AuthCode, docsguidToGetServerState.ToArray());
                res.Thrown();

                // расстановка статусов документам пришедшим с сервера
                for (int i = 0; i < stateArray.Length; i++)
                {
                    string id = docsguidToGetServerState[i];
                    // A duplicate id in the input gives two entries with that id, and
                    // SingleOrDefault then throws.
                    var docstate = docStatesList.SingleOrDefault(d => d.Id == id);
                    docstate.State = stateArray[i].State;
                    docstate.HashCode = stateArray[i].HashCode;
                }
                return docStatesList.ToArray();
            }
            catch (ConnectionException ex)
            {
                LogAdapter.LogError("Не удалось установить соединение с сервером!");
                throw ex;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in GetStates: {0} client: {1}", ex.ToString(), client.ToString());
                throw ex;
            }
        }

        public ArrayWraper GetStates7(GuidArray documents)
        {
            return ArrayWraper.FromArray(GetStates(documents));
        }

        #endregion

        public GuidArray CreateGuidArray()
        {
            return new GuidArray();
        }

        #region Replacing Docs

        /// <summary>
        /// Вернуть истину если документ уже был послан этой конфигурацией
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool LocalDocumentIsSended(string id)
        {
            return Repository.Instance.LocalDocumentIsSended(id);
        }

        /// <summary>
        /// Устанавливает документ как обработанный
        /// </summary>
        /// <param name="id"></param>
        public void SetlocalDocIsProcessed(string id)
        {
            // Rejects a null or empty id; repository errors are rethrown with the id in the
            // message and the original as inner exception.
            if (string.IsNullOrEmpty(id))
                throw new Exception("Не указан id документа");
            try
            {
                Repository.Instance.SetlocalDocIsProcessed(id);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Не удалось установить документу {0} значение отправленный", id),ex);
            }
        }

        #endregion

        #region directories sync

        /// <summary>
        /// Searches the service's organization directory by INN and name; unlike the document
        /// calls, every error takes the single logging catch.
        /// </summary>
        public OrganizationAddress[] FindOrganization(string inn, string name)
        {
            try
            {
                TestConnect();
                OperationResult res;
                var organizations = client.FindOrganization(out res, AuthCode, inn, name);
                res.Thrown();
                return organizations.ToArray();
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in FindOrganization: {0}", ex.ToString());
                throw ex;
            }
        }

        public ArrayWraper FindOrganization7(string inn, string name)
        {
            return ArrayWraper.FromArray(FindOrganization(inn, name));
        }

        #endregion

        #region Login

        /// <summary>
        /// Загрузить в ответ информацию которая позволяет определить данные о программе
        /// </summary>
        /// <param name="configurationName"></param>
        /// <returns></returns>
        public LoginResult Login(string configurationName)
        {
            // Sends configurationName with AuthCode and returns the server's LoginResult once the
            // OperationResult passes Thrown.
            try
            {
                TestConnect();
                OperationResult res;
                var loginResult=client.Login(out res, AuthCode, configurationName);
                res.Thrown();
                return loginResult;
            }
            catch (Exception ex)
            {
                LogAdapter.LogError("Error in Login: {0}", ex.ToString());
                throw ex;
            }
        }
        /// <summary>
        /// Read only by SendDocument; when true, local From and To are replaced by their remote
        /// analogs before encryption.
        /// </summary>
        public bool AutoOverideAnalogs {get;set;}

        #endregion

    }
}
