/*
 * Exercises FileFetcher's download and zip extraction against a local HttpListener rather than the
 * library service. Each test starts a listener on a free loopback port that answers with one fixed
 * 300,000-byte body, and gets a temporary folder for the files; Dispose closes both. A background
 * loop serves the requests. For "/stall" it sends only the first 1,000 bytes of a response that
 * promised all of them, which is what the timeout test relies on.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Bookworm.AppCode;
using Ionic.Zip;
using Xunit;

namespace Bookworm.Tests
{
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// Ends with the separator so file names are appended directly.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bw-dl-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private readonly byte[] body = new byte[300000];

        public DownloadTests()
        {
            Directory.CreateDirectory(folder);
            // A fixed seed gives the same body every run.
            new Random(1).NextBytes(body);
            // Binding port 0 makes the system pick a free port, which is read and then released so
            // the HttpListener prefix can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            // Not awaited: the loop keeps serving for the test's lifetime.
            Task.Run(Serve);
        }

        // Serves body; "/stall" sends its headers and a first part, then never the rest.
        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                // Set for "/stall" too, so the client expects 300,000 bytes and waits after the
                // first 1,000.
                context.Response.ContentLength64 = body.Length;
                if (context.Request.Url.AbsolutePath == "/stall")
                {
                    await context.Response.OutputStream.WriteAsync(body, 0, 1000);
                    await context.Response.OutputStream.FlushAsync();
                    // The response is neither closed nor given more bytes, so the connection stays
                    // open with nothing arriving.
                    continue;
                }
                await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task FetchWritesTheFileAndReportsProgress()
        {
            FileFetcher fetcher = new FileFetcher(TimeSpan.FromSeconds(10));
            int reports = 0;
            // The callback counts progress reports, and at least one is expected; TotalBytes must
            // match the announced length.
            await fetcher.Fetch(baseUrl + "pdf", folder + "B1.pdf", () => reports++);

            Assert.Equal(body, File.ReadAllBytes(folder + "B1.pdf"));
            Assert.Equal(body.Length, fetcher.TotalBytes);
            Assert.Equal(body.Length, fetcher.BytesReceived);
            Assert.True(reports > 0);
        }

        [Fact]
        public async Task PauseHoldsTheTransferBeyondTheTimeoutAndResumeCompletes()
        {
            FileFetcher fetcher = new FileFetcher(TimeSpan.FromSeconds(3));
            // Paused before the fetch starts, so no byte should arrive while paused.
            fetcher.IsPaused = true;
            Task fetch = fetcher.Fetch(baseUrl + "pdf", folder + "B1.pdf", () => { });
            // Four seconds is past the three-second timeout; the fetch still pending shows that
            // time spent paused does not count toward it.
            await Task.Delay(4000);

            Assert.False(fetch.IsCompleted);
            Assert.Equal(0, fetcher.BytesReceived);

            fetcher.IsPaused = false;
            await fetch;
            Assert.Equal(body, File.ReadAllBytes(folder + "B1.pdf"));
        }

        [Fact]
        public async Task StalledTransferTimesOut()
        {
            FileFetcher fetcher = new FileFetcher(TimeSpan.FromSeconds(3));

            // After 1,000 bytes nothing more comes, so three seconds without progress cancel the
            // fetch; ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => fetcher.Fetch(baseUrl + "stall", folder + "B1.pdf", () => { }));
            // Bytes received before the stall stay counted.
            Assert.Equal(1000, fetcher.BytesReceived);
        }

        [Fact]
        public void ZipIsExtractedIntoTheFolderNamedAfterIt()
        {
            using (ZipFile zip = new ZipFile())
            {
                zip.AddEntry("addtional.txt", "{\"0\":[]}");
                zip.AddEntry("media/a.mp3", new byte[] { 1, 2, 3 });
                zip.Save(folder + "B1_json.ZIP");
            }

            // The output folder is the archive's name without its extension, here "B1_json", and
            // entries keep their subfolders, as media/a.mp3 shows.
            FileFetcher.Extract(folder + "B1_json.ZIP");

            Assert.Equal("{\"0\":[]}", File.ReadAllText(folder + "B1_json/addtional.txt"));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(folder + "B1_json/media/a.mp3"));
        }
    }
}
