/*
 * Tests the client's local features against a temporary database folder. Each test gets a new
 * DocExchangeClient connected to a unique folder under the temp path, and Dispose disposes the
 * client and deletes the folder. The tests cover nomenclature and counterpart analogs, local sent
 * marks, creating documents by type name, nomenclature properties and data surviving a reconnect.
 */
using System;
using System.IO;
using System.Linq;
using DocExchange.ComClient;
using DocExchange.ComClient.Core;
using DocExchange.ComClient.Documents;
using DocExchange.Common;
using DocExchange.DataContracts;
using Xunit;

namespace Tests
{
    public class ClientLocalTests : IDisposable
    {
        readonly string dbFolder = Path.Combine(Path.GetTempPath(), "client-" + Guid.NewGuid().ToString("N"));
        readonly DocExchangeClient client;

        public ClientLocalTests()
        {
            client = Connect(dbFolder, "http://127.0.0.1:" + UpdaterTests.FreePort() + "/DocExchange.svc", "alice", "alice-pass");
        }

        public static DocExchangeClient Connect(string dbFolder, string url, string user, string password)
        {
            var client = new DocExchangeClient { DbFolder = dbFolder, Url = url, UserName = user, Password = password };
            client.Connect();
            return client;
        }

        public void Dispose()
        {
            client.Dispose();
            Directory.Delete(dbFolder, true);
        }

        [Fact]
        public void NomenclatureAnalogs()
        {
            // The padded arguments check trimming: later lookups with unpadded values find this
            // row, and NameRemoute comes back as "Гвозди".
            client.AddAnalog(" 7701 ", " R-1 ", "шт ", "L-1", "кг", "Гвозди ");
            // A second analog for the same INN, remote id and unit is rejected even with another
            // local id; xUnit's Assert.Throws matches the exact type, so this must be a plain
            // Exception.
            Assert.Throws<Exception>(() => client.AddAnalog("7701", "R-1", "шт", "L-9", "кг", "Гвозди"));

            var analog = client.GetAnalog("7701", "R-1", "шт");
            Assert.Equal("L-1", analog.IdLocal);
            Assert.Equal("кг", analog.UnitNameLocal);
            // Lookup arguments are trimmed as well, so " R-1" matches "R-1".
            Assert.True(client.HaveAnalog("7701", " R-1", "шт"));
            Assert.True(client.HaveAnalogLocal("7701", "L-1", "кг"));
            Assert.True(client.HaveRecordAnalog("7701", "R-1", "шт"));
            Assert.Equal("Гвозди", client.GetAnalogsByINN("7701").Single().NameRemoute);

            var item = client.CreateEmptyAnalog();
            item.INN = "7701"; item.IdRemoute = "R-1"; item.UnitNameRemoute = "шт"; item.IdLocal = "L-2"; item.UnitNameLocal = "уп";
            // The row matched by INN, remote id and remote unit gets the new local id and unit.
            client.UpdateAnalog(item);
            Assert.Equal("L-2", client.GetAnalog("7701", "R-1", "шт").IdLocal);

            // An incomplete analog is a record, not an analog, and saving it again updates the same row.
            client.SaveOrUpadateAnalog(new NomenclatureAnalog { INN = "7702", IdRemoute = "R-2", UnitNameRemoute = "шт", IdLocal = "", UnitNameLocal = "", NameRemoute = "Шурупы" });
            Assert.True(client.HaveRecordAnalog("7702", "R-2", "шт"));
            Assert.False(client.HaveAnalog("7702", "R-2", "шт"));
            // GetAnalog throws a RepositoryException for a row without a local mapping, where
            // HaveAnalog only returns false.
            Assert.Throws<RepositoryException>(() => client.GetAnalog("7702", "R-2", "шт"));
            client.SaveOrUpadateAnalog(new NomenclatureAnalog { INN = "7702", IdRemoute = "R-2", UnitNameRemoute = "шт", IdLocal = "L-3", UnitNameLocal = "шт", NameRemoute = "Шурупы" });
            Assert.Equal("L-3", client.GetAnalogsByINN("7702").Single().IdLocal);
            // Sorting makes the comparison independent of the order in which GetAllINN returns the
            // INNs.
            Assert.Equal(new[] { "7701", "7702" }, client.GetAllINN().OrderBy(x => x));

            client.DeleteAnalog("7701", "R-1", "шт");
            // Deleting removes the whole record, not just its mapping.
            Assert.False(client.HaveRecordAnalog("7701", "R-1", "шт"));
            Assert.Empty(client.GetAnalogsByINN("7701"));
        }

        [Fact]
        public void ConterpartAnalogs()
        {
            var remote = new OrganizationAddress { INN = "5001", Name = "Бета" };
            // The local side is given as an "INN | Name" string and comes back as an
            // OrganizationAddress whose ToString gives the same string.
            client.AddOrUpdateConterpartAnalog(remote, "L1 | Бета локальная", "Бета", "5001", false);

            var local = client.GetConterpartAnalog(remote, false);
            Assert.Equal("L1 | Бета локальная", local.ToString());
            // The boolean flag selects a separate set of mappings: one saved with false is not
            // found with true.
            Assert.Null(client.GetConterpartAnalog(remote, true));
            Assert.True(client.HaveRecordConterpartAnalog(remote, false));
            Assert.True(client.HaveRemoteConterpartAnalog(remote, false));
            Assert.True(client.HaveLocalConterpartAnalog("L1 | Бета локальная", false));
            Assert.False(client.HaveLocalConterpartAnalog("L1 | Бета локальная", true));

            var row = client.GetConterpartAnalogs(false, false).Single();
            // The existing row is rewritten, so the same remote address now maps to local INN L2.
            client.AddOrUpdateConterpartRecord(row, "L2 | Другая", "Бета", "5001", false);
            Assert.Equal("L2", client.GetConterpartAnalog(remote, false).INN);

            // An unknown remote address leaves one empty row, however often it comes.
            var unknown = new OrganizationAddress { INN = "6001", Name = "Гамма" };
            // An address with no mapping is returned as the same instance, unchanged.
            Assert.Same(unknown, Repository.Instance.ReplaceRemouteToLocalAnalogConterpart(unknown));
            Repository.Instance.ReplaceRemouteToLocalAnalogConterpart(unknown);
            // An address without an INN leaves no row, however often it comes.
            var noInn = new OrganizationAddress { INN = "", Name = "Дельта" };
            for (int i = 0; i < 2; i++)
            {
                Assert.Same(noInn, Repository.Instance.ReplaceRemouteToLocalAnalogConterpart(noInn));
                Assert.Same(noInn, Repository.Instance.ReplaceLocalToRemouteAnalogConterpart(noInn));
            }
            // Two rows remain, the 5001 mapping and the empty 6001 row; with true as the first
            // argument only the complete 5001 mapping is listed.
            Assert.Equal(2, client.GetConterpartAnalogs(false, false).Length);
            Assert.Equal("5001", client.GetConterpartAnalogs(true, false).Single().INNRemoute);
            Assert.False(client.HaveRemoteConterpartAnalog(unknown, false));
            Assert.True(client.HaveRecordConterpartAnalog(unknown, false));

            // Rewriting the empty row into a copy of the existing mapping breaks the unique index.
            Assert.Throws<RepositoryException>(() => client.AddOrUpdateConterpartAnalog(unknown, "L2 | Другая", "Бета", "5001", false));

            // Deleting the 5001 row leaves only the empty 6001 row.
            client.DeleteConterpart(row, false);
            Assert.Equal("6001", client.GetConterpartAnalogs(false, false).Single().INNRemoute);
        }

        [Fact]
        public void LocalSentMarks()
        {
            Assert.False(client.LocalDocumentIsSended("doc-1"));
            // Marks are kept per id: marking doc-1 doesn't mark doc-2.
            client.SetlocalDocIsProcessed("doc-1");
            Assert.True(client.LocalDocumentIsSended("doc-1"));
            Assert.False(client.LocalDocumentIsSended("doc-2"));
            // An empty id is rejected with a plain Exception.
            Assert.Throws<Exception>(() => client.SetlocalDocIsProcessed(""));
        }

        [Fact]
        public void CreateDocumentByName()
        {
            foreach (var name in new[] { DocumentNames.SaleDocument, DocumentNames.SaleInvoice, DocumentNames.SaleOrder, DocumentNames.PriceList, DocumentNames.PriceListWeb })
            {
                // Each name yields the class of that name with this client as sender, while an
                // unknown name gives null instead of an exception.
                var doc = client.CreateDocument(name);
                Assert.Equal(name, doc.GetType().Name);
                Assert.Same(client, doc.sender);
            }
            Assert.Null(client.CreateDocument("Unknown"));
        }

        [Fact]
        public void NomenclatureProperties()
        {
            var item = new Nomenclature();
            Assert.Empty(item.GetPropertys());
            Assert.Equal(0, item.GetPropertys7().Count);

            item.AddProperty("Цвет", "красный");
            item.AddProperty("Вес", "5");
            // GetPropertys keeps insertion order, and GetPropertys7 wraps the same items with a
            // zero-based Item, so index 1 is the second property added.
            Assert.Equal(new[] { "Цвет=красный", "Вес=5" }, item.GetPropertys().Select(p => p.Name + "=" + p.Value));
            var wrapped = item.GetPropertys7();
            Assert.Equal(2, wrapped.Count);
            Assert.Equal("Вес", ((NomenclatureProperty)wrapped.Item(1)).Name);
        }

        [Fact]
        public void ReconnectKeepsData()
        {
            client.AddAnalog("7701", "R-1", "шт", "L-1", "кг", "Гвозди");
            client.SetlocalDocIsProcessed("doc-1");
            // Disconnect and Connect on the same object keep DbFolder, and analogs and sent marks
            // persist in database.sqlite inside that folder.
            client.Disconnect();
            client.Connect();
            Assert.Equal(dbFolder, client.DbFolder);
            Assert.True(client.HaveAnalog("7701", "R-1", "шт"));
            Assert.True(client.LocalDocumentIsSended("doc-1"));
            Assert.True(File.Exists(Path.Combine(dbFolder, "database.sqlite")));
        }
    }
}
