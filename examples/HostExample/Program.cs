// The COM host's part, as an accounting program would play it through COM:
// HostExample URL USER PASSWORD DBFOLDER RECIPIENT_INN
using System;
using DocExchange.ComClient;
using DocExchange.DataContracts;

namespace HostExample
{
    static class Program
    {
        static void Main(string[] args)
        {
            var client = new DocExchangeClient
            {
                Url = args[0],
                UserName = args[1],
                Password = args[2],
                DbFolder = args[3]
            };
            client.Connect();
            if (!client.HavePrivateKey())
                client.GeneratePrivateKey();

            var me = client.Login("HostExample").Organization;
            Console.WriteLine("Organization: {0}", me);

            var order = client.CreateDocument("SaleOrder");
            order.Id = Guid.NewGuid().ToString();
            order.Number = "SO-" + DateTime.Now.ToString("HHmmss");
            order.Date = DateTime.Now;
            order.From = me;
            order.To = new OrganizationAddress { INN = args[4], Name = string.Empty };
            // A failed send is only printed, so the program still goes on to read incoming
            // documents.
            try
            {
                client.SendDocument(order);
                Console.WriteLine("Sent {0} {1} to {2}", order.GetType().Name, order.Number, args[4]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Not sent: {0}", ex.Message);
            }

            // The period runs from 30 days before today to one day after now.
            foreach (var netDoc in client.GetDocuments(null, false, DateTime.Today.AddDays(-30), DateTime.Now.AddDays(1)))
            {
                // doc.GetType().Name prints the concrete document class, such as SaleOrder.
                var doc = client.GetDocument(netDoc);
                Console.WriteLine("Received {0} {1} of {2:d} from {3}", doc.GetType().Name, doc.Number, doc.Date, netDoc.From);
            }
            client.Disconnect();
            client.Dispose();
        }
    }
}
