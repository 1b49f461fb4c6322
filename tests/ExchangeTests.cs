/*
 * Runs end-to-end exchanges between DocExchangeClient instances and a stub service hosted
 * in-process over HTTP on a free loopback port. Each test gets a fresh temp folder holding an
 * accounts file for three users and one local folder per client; Dispose closes the host and
 * deletes the folder. Client connects a user through ClientLocalTests.Connect and by default
 * generates a private key, because sending to an organization whose user has no key is refused.
 * Use reconnects a client before it acts after another client was connected. NewDocument gives
 * each document a new Guid id, always from alpha.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using DocExchange.ComClient;
using DocExchange.ComClient.Documents;
using DocExchange.Common;
using DocExchange.Common.DataTypes;
using DocExchange.DataContracts;
using DocExchange.ServiceStub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The exchange jobs through DocExchangeClient against the service's replacement, hosted here.
    /// The local database is one per process, so a client is connected again before it is used.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Unique per test, since xUnit creates a new class instance for every test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "exchange-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is free when probed but not reserved, so the host must bind it soon after.
        /// </summary>
        readonly string url = "http://127.0.0.1:" + UpdaterTests.FreePort() + "/DocExchange.svc";
        ServiceHost host;
        readonly OrganizationAddress alpha = new OrganizationAddress { INN = "7701000001", Name = "ООО Альфа" };
        readonly OrganizationAddress beta = new OrganizationAddress { INN = "7702000002", Name = "ООО Бета" };
        /// <summary>
        /// Query window of ten days either side of today; NewDocument dates documents today at
        /// 09:00, inside it.
        /// </summary>
        readonly DateTime from = DateTime.Today.AddDays(-10), till = DateTime.Today.AddDays(10);

        public ExchangeTests()
        {
            Directory.CreateDirectory(dir);
            var accounts = Path.Combine(dir, "accounts.txt");
            // Each line is login;password;INN;name, and passwords follow the user + "-pass"
            // pattern that Client uses. No test creates a client for carol, so her user never gets
            // a key.
            File.WriteAllLines(accounts, new[]
            {
                "alice;alice-pass;7701000001;ООО Альфа",
                "bob;bob-pass;7702000002;ООО Бета",
                "carol;carol-pass;7703000003;ООО Гамма"
            });
            // The host field is assigned on the other thread; Join in OffThread makes it visible
            // before the constructor returns.
            OffThread(() => host = DocExchangeService.Host(url, accounts));
        }

        public void Dispose()
        {
            OffThread(() => host.Close());
            // Recursive delete removes every client's local store along with the accounts file.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Mono's ServiceHost leaves a TransactionScope on the thread that opens or closes it, and
        /// SQLite connections opened later on that thread would enlist in it.
        /// </summary>
        static void OffThread(Action action)
        {
            var thread = new System.Threading.Thread(() => action());
            thread.Start();
            thread.Join();
        }

        DocExchangeClient Client(string user, string folder = null, bool withKey = true)
        {
            // folder defaults to the user name, so two clients of one user need distinct folders,
            // as bob and bob2 do, to get separate local stores and keys.
            var client = ClientLocalTests.Connect(Path.Combine(dir, folder ?? user), url, user, user + "-pass");
            // Tests of login or key import opt out so they start with no key.
            if (withKey)
                client.GeneratePrivateKey();
            return client;
        }

        static DocExchangeClient Use(DocExchangeClient client)
        {
            // Needed when another client was created or connected after this one, as a is after b
            // in SaleOrderGoesFromAToB.
            client.Connect();
            return client;
        }

        BaseDocument NewDocument(DocExchangeClient client, string type, OrganizationAddress to)
        {
            // CreateDocument picks the concrete class from the type name, as the IsType checks on
            // received documents show; the number "№ <type>" lets tests compare numbers after
            // transit.
            var doc = client.CreateDocument(type);
            doc.Id = Guid.NewGuid().ToString();
            doc.Number = "№ " + type;
            doc.Date = DateTime.Today.AddHours(9);
            // Only alice's account owns alpha's INN, so documents from NewDocument are meant to be
            // sent by alice unless From is replaced.
            doc.From = alpha;
            doc.To = to;
            return doc;
        }

        [Fact]
        public void ConnectLoginAndFindOrganizations()
        {
            var a = Client("alice", withKey: false);
            // Login returns the organization tied to alice's account on the service.
            a.TestConnect();
            Assert.Equal(alpha.ToString(), a.Login("test").Organization.ToString());
            // Search by INN returns its single match, both criteria null return all three
            // accounts, and a name fragment finds "ООО Гамма".
            Assert.Equal(new[] { beta.ToString() }, a.FindOrganization("7702000002", null).Select(o => o.ToString()));
            Assert.Equal(3, a.FindOrganization(null, null).Length);
            // FindOrganization7 returns the same kind of result as a collection read through Count
            // and Item(index) instead of an array.
            var found = a.FindOrganization7(null, "Гамма");
            Assert.Equal(1, found.Count);
            Assert.Equal("7703000003", ((OrganizationAddress)found.Item(0)).INN);

            // With a wrong password the service refuses the call, and the client raises
            // DocExchangeException carrying the service's message.
            var wrong = ClientLocalTests.Connect(Path.Combine(dir, "wrong"), url, "alice", "bad");
            var error = Assert.Throws<DocExchangeException>(() => wrong.TestConnect());
            Assert.Equal("Неизвестный пользователь", error.Message);
        }

        [Fact]
        public void ConnectAgainReplacesFaultedChannel()
        {
            var a = Client("alice", withKey: false);
            // Under Mono the channel stands behind a remoting proxy; faulting it plays a failed transport.
            var proxy = System.Runtime.Remoting.RemotingServices.GetRealProxy(a.client.InnerChannel);
            // The real proxy keeps the channel in the private field "channel", and
            // CommunicationObject.Fault is not public, so both are reached by reflection.
            var channel = proxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(proxy);
            typeof(System.ServiceModel.Channels.CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
            Assert.Equal(CommunicationState.Faulted, a.client.State);

            // Connect must replace the faulted channel with a new one in the Created state;
            // TestConnect then proves the new channel works.
            a.Connect();
            Assert.Equal(CommunicationState.Created, a.client.State);
            a.TestConnect();
        }

        [Fact]
        public void PrivateKeysAndKeyCache()
        {
            var b = Client("bob", withKey: false);
            // A fresh client folder has no key until GeneratePrivateKey runs.
            Assert.False(b.HavePrivateKey());
            b.GeneratePrivateKey();
            Assert.True(b.HavePrivateKey());
            // The exported text is kept to move bob's key into a second folder later.
            var exported = b.ExportPrivateKey();

            var a = Use(Client("alice"));
            // Sending to beta fills alice's public key cache; ClearPublicKeyCache returns how many
            // entries it removed, one the first time and zero after.
            a.SendDocument(NewDocument(a, DocumentNames.SaleOrder, beta));
            Assert.Equal(1, a.ClearPublicKeyCache());
            Assert.Equal(0, a.ClearPublicKeyCache());

            // bob2 is a second local store for bob with no key of its own; importing the exported
            // key lets it read the order sent to beta.
            var b2 = Client("bob", "bob2", withKey: false);
            b2.ImportPrivateKey(exported);
            Assert.Equal(exported, b2.ExportPrivateKey());
            // Single also proves the order above is bob's only document in the window.
            var netDoc = b2.GetDocuments(null, false, from, till).Single();
            Assert.Equal("№ SaleOrder", b2.GetDocument(netDoc).Number);
            // Invalid key text throws a plain Exception; Assert.Throws requires that exact type.
            Assert.Throws<Exception>(() => b2.ImportPrivateKey("not a key"));
        }

        [Fact]
        public void SaleOrderGoesFromAToB()
        {
            var b = Client("bob");
            var a = Client("alice");
            var order = NewDocument(a, DocumentNames.SaleOrder, beta);
            a.SendDocument(order);
            // LocalDocumentIsSended reads alice's local record that the send succeeded.
            Assert.True(a.LocalDocumentIsSended(order.Id));

            Use(b);
            // Filtering by another type or by a date range after today returns nothing.
            Assert.Empty(b.GetDocuments(DocumentNames.PriceList, false, from, till));
            Assert.Empty(b.GetDocuments(null, false, till, till.AddDays(1)));
            var netDoc = b.GetDocuments(DocumentNames.SaleOrder, false, from, till).Single();
            Assert.Equal(1, b.GetDocuments7(null, false, from, till).Count);
            // A SaleOrder travels in Doc25, while the web price list below uses Doc27.
            Assert.Equal(DocExchange.DataContracts.NetDocumentFormat.Doc25, netDoc.Format);
            // ClientId is the sender's document id, linking the service copy to alice's local one.
            Assert.Equal(order.Id, netDoc.ClientId);
            Assert.Equal(alpha.ToString(), netDoc.From.ToString());
            // After the first incoming document from alpha, bob has one counterpart analog row
            // with the remote INN and an empty local INN.
            var unmatched = b.GetConterpartAnalogs(false, false).Single();
            Assert.Equal(alpha.INN, unmatched.INNRemoute);
            Assert.Equal("", unmatched.INNLocal);

            var received = b.GetDocument(netDoc);
            Assert.IsType<SaleOrder>(received);
            Assert.Equal(order.Number, received.Number);
            Assert.Equal(order.Date, received.Date);
            // The hash stored with the network document equals GetHash of the document alice sent.
            Assert.Equal(order.GetHash(), netDoc.HashCode);

            // SetProcessedRemoute passes bob's own id "B-1" to the service; the sender then sees
            // the Processed state below.
            b.SetProcessedRemoute(netDoc, "B-1");
            Assert.Empty(b.GetDocuments(null, true, from, till));

            Use(a);
            // A random id alice never sent is added to show that unknown ids report Draft.
            var ids = a.CreateGuidArray();
            ids.Add(order.Id);
            ids.Add(Guid.NewGuid().ToString());
            var states = a.GetStates(ids);
            // States come back in the order of the ids given.
            Assert.Equal(new[] { (int)DocExchangeState.Processed, (int)DocExchangeState.Draft }, states.Select(s => s.State));
            Assert.Equal(netDoc.HashCode, states[0].HashCode);
            Assert.Equal(2, a.GetStates7(ids).Count);

            // The sender can overwrite the state with SetSendedRemoute and SetDocumentStatus; each
            // change is read back through GetStates.
            a.SetSendedRemoute(netDoc);
            Assert.Equal((int)DocumentStatus.Sended, a.GetStates(ids)[0].State);
            a.SetDocumentStatus(netDoc, (int)DocumentStatus.Canceled);
            Assert.Equal((int)DocumentStatus.Canceled, a.GetStates(ids)[0].State);

            // A canceled document still appears among alice's sent documents.
            Assert.Equal(order.Id, a.GetMyDocuments(null, false, from, till).Single().ClientId);
            Assert.Equal(1, a.GetMyDocuments7(DocumentNames.SaleOrder, false, from, till).Count);
        }

        [Fact]
        public void SendingIsRefusedWithoutIdOrRecipientKey()
        {
            var a = Client("alice");
            var noId = NewDocument(a, DocumentNames.SaleInvoice, beta);
            // A null id is refused with a plain Exception carrying this message.
            noId.Id = null;
            Assert.Equal("Не указан Id исходяшего документа", Assert.Throws<Exception>(() => a.SendDocument(noId)).Message);

            // Carol's user never generated a key; the send fails with DocExchangeException and the
            // document is not marked as sent locally.
            var toCarol = NewDocument(a, DocumentNames.SaleInvoice, new OrganizationAddress { INN = "7703000003", Name = "ООО Гамма" });
            Assert.Throws<DocExchangeException>(() => a.SendDocument(toCarol));
            Assert.False(a.LocalDocumentIsSended(toCarol.Id));
        }

        [Fact]
        public void DraftIsSavedAndReadBack()
        {
            var a = Client("alice");
            var draft = NewDocument(a, DocumentNames.SaleDocument, beta);
            draft.SenderParentDocId = "P-1";
            // SaveDocument keeps a local draft: it reads back by id as the same type with
            // identical XML, including SenderParentDocId, yet alice's sent list stays empty.
            a.SaveDocument(draft);

            var back = a.GetDocument(draft.Id);
            Assert.IsType<SaleDocument>(back);
            Assert.Equal(SerializeUtils.ObjectToXml(draft), SerializeUtils.ObjectToXml(back));
            Assert.Empty(a.GetMyDocuments(null, false, from, till));
        }

        [Fact]
        public void PublicPriceListIsReadAndSaved()
        {
            var b = Client("bob");
            var a = Client("alice");
            // Casting the received document to PriceList below works, so PriceListWeb is a
            // PriceList.
            var price = (PriceListWeb)NewDocument(a, DocumentNames.PriceListWeb, beta);
            foreach (var id in new[] { "N-1", "N-2" })
                price.Products.Add(new ExchangeDocumentLine { Nomenclature = new Nomenclature { Id = id, Name = "Товар " + id }, Unit = new Unit { Name = "шт" } });
            a.SendDocument(price);

            Use(b);
            var netDoc = b.GetDocuments(DocumentNames.PriceListWeb, false, from, till).Single();
            Assert.Equal(DocExchange.DataContracts.NetDocumentFormat.Doc27, netDoc.Format);
            var received = (PriceList)b.GetDocument(netDoc);
            // Product order survives transit: the second line is N-2.
            Assert.Equal("Товар N-2", received.Products[1].Nomenclature.Name);

            // SavePriceList stores one analog row per product under the sender's INN with the
            // remote ids, yet HaveAnalog still reports false for N-1 in "шт".
            b.SavePriceList(received);
            var rows = b.GetAnalogsByINN(alpha.INN);
            Assert.Equal(new[] { "N-1", "N-2" }, rows.Select(r => r.IdRemoute).OrderBy(x => x));
            Assert.False(b.HaveAnalog(alpha.INN, "N-1", "шт"));
        }

        [Fact]
        public void AutoOverideAnalogsSendsRemoteAddresses()
        {
            var b = Client("bob");
            var a = Client("alice");
            // Each call ties a local "INN | name" text to a remote organization; the last argument
            // is true only for the row of alice's own organization.
            a.AddOrUpdateConterpartAnalog(beta, "B-LOCAL | Бета у нас", beta.Name, beta.INN, false);
            a.AddOrUpdateConterpartAnalog(alpha, "A-LOCAL | Мы", alpha.Name, alpha.INN, true);
            // With AutoOverideAnalogs on, SendDocument replaces the local From and To with the
            // mapped remote addresses, which is what bob sees.
            a.AutoOverideAnalogs = true;
            // FromURL parses the same "first | second" text that ToString produces.
            var order = NewDocument(a, DocumentNames.SaleOrder, OrganizationAddress.FromURL("B-LOCAL | Бета у нас"));
            order.From = OrganizationAddress.FromURL("A-LOCAL | Мы");
            a.SendDocument(order);

            Use(b);
            var netDoc = b.GetDocuments(null, false, from, till).Single();
            Assert.Equal(alpha.ToString(), netDoc.From.ToString());
            Assert.Equal(beta.ToString(), netDoc.To.ToString());
            Assert.Equal(order.Number, b.GetDocument(netDoc).Number);
        }
    }
}
