/*
 * Tests HeadlineUpdater against an HttpListener on a free loopback port that answers /version.xml
 * with "7" and every other path with an empty 404. The server runs on a background thread and
 * counts requests, so a test can prove the updater never called it. Each test sets the revision
 * and last check time by writing the local version file into its own temp folder before calling
 * NeedUpdate. ExtractUpdate is checked separately with a zip built by FastZip.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HeadLine.Updater;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// Unique per test, and the updater's base folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        /// <summary>
        /// Incremented on the server thread through Interlocked and read by
        /// RecentCheckSkipsTheServer.
        /// </summary>
        int requests;

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
            url = "http://127.0.0.1:" + FreePort();
            // HttpListener prefixes must end with a slash.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // A background thread cannot keep the process alive while blocked in GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once, so the port is
            // only likely to stay free, not reserved.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            // GetContext throws once Dispose closes the listener, and the empty catch ends the
            // loop and the thread without error.
            try
            {
                while (true)
                {
                    var context = listener.GetContext();
                    Interlocked.Increment(ref requests);
                    // Only /version.xml gets a body, and an empty body also selects the 404
                    // status.
                    var body = Encoding.ASCII.GetBytes(context.Request.Url.AbsolutePath == "/version.xml" ? "7" : "");
                    context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(dir, true);
        }

        HeadlineUpdater Updater()
        {
            return new HeadlineUpdater(dir) { BaseUpdateUrl = url };
        }

        void WriteLocalVersion(int revision, DateTime lastUpdate)
        {
            // Sets the revision and last check time the updater reads on its next NeedUpdate.
            SerializeUtils.ToFile(Path.Combine(dir, HeadlineUpdater.VersionFile),
                new UpdateInfo { CurrentRevision = revision, LastUpdate = lastUpdate });
        }

        [Fact]
        public void NeedUpdateComparesRevisions()
        {
            // With no local version file an update is needed.
            Assert.True(Updater().NeedUpdate());

            // Same revision as the server's "7" and a day-old check: no update, and NeedUpdate
            // rewrites LastUpdate to now.
            WriteLocalVersion(7, DateTime.Now.AddDays(-1));
            Assert.False(Updater().NeedUpdate());
            var stamped = SerializeUtils.FromFile<UpdateInfo>(Path.Combine(dir, HeadlineUpdater.VersionFile));
            Assert.True((DateTime.Now - stamped.LastUpdate).TotalMinutes < 1);

            // Local revision 6 is below the server's 7, so an update is needed.
            WriteLocalVersion(6, DateTime.Now.AddDays(-1));
            Assert.True(Updater().NeedUpdate());
        }

        [Fact]
        public void RecentCheckSkipsTheServer()
        {
            // A check five minutes ago returns false without any request, even though revision 1
            // is older than 7.
            WriteLocalVersion(1, DateTime.Now.AddMinutes(-5));
            Assert.False(Updater().NeedUpdate());
            Assert.Equal(0, requests);
        }

        [Fact]
        public void UnreachableServerAsksForNoUpdate()
        {
            WriteLocalVersion(7, DateTime.Now.AddDays(-1));
            var updater = Updater();
            // A freshly probed port has no listener, so the request fails and NeedUpdate answers
            // false instead of throwing.
            updater.BaseUpdateUrl = "http://127.0.0.1:" + FreePort();
            Assert.False(updater.NeedUpdate());
        }

        [Fact]
        public void ExtractUpdateCopiesTreeOverBaseFolder()
        {
            var download = Path.Combine(dir, "download");
            var source = Path.Combine(dir, "source");
            var target = Path.Combine(dir, "target");
            Directory.CreateDirectory(Path.Combine(source, "lib"));
            Directory.CreateDirectory(download);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(source, "app.txt"), "new");
            File.WriteAllText(Path.Combine(source, "lib", "part.txt"), "part");
            File.WriteAllText(Path.Combine(target, "app.txt"), "old");
            // Recursive zipping stores lib/part.txt with its folder, under the file name the
            // updater looks for in the download folder.
            new FastZip().CreateZip(Path.Combine(download, HeadlineUpdater.updateFileName), source, true, null);

            // Extraction overwrites existing files in the target and creates missing subfolders.
            new HeadlineUpdater(target).ExtractUpdate(download);

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "app.txt")));
            Assert.Equal("part", File.ReadAllText(Path.Combine(target, "lib", "part.txt")));
        }
    }
}
