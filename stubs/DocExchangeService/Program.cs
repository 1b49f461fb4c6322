// Starts the stand-in DocExchange service: DocExchangeService.exe URL [accounts file]; stops on Ctrl+C.
using System;
using System.IO;

namespace DocExchange.ServiceStub
{
    static class Program
    {
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8733/DocExchange.svc";
            string accounts = args.Length > 1 ? args[1]
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.txt");
            using (var host = DocExchangeService.Host(url, accounts))
            {
                Console.WriteLine("DocExchange service stand-in listening at {0}", url);
                System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
