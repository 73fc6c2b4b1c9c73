// Starts the stand-in for the library's cbs web service (stubs/LibraryService) in-process on a free
// loopback port, once for all test classes of the "LibraryService" collection.
using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Bookworm.Tests
{
    public class LibraryServiceFixture : IDisposable
    {
        private readonly WebApplication app;

        public LibraryServiceFixture()
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped right away so
            // the service host can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            app = LibraryService.ServiceHost.Start(BaseUrl);
        }

        public string BaseUrl { get; }

        // Library 1 (DonViID 11): users an/123456 and binh/abc123.
        public string HanoiDomain => BaseUrl + "/tvhanoi";

        // Library 2 (DonViID 21): user cuong/123456.
        public string DaNangDomain => BaseUrl + "/tvdanang";

        public void Dispose()
        {
            // Stop the host before disposing it. Both are waited on synchronously because Dispose
            // cannot be async.
            app.StopAsync().Wait();
            app.DisposeAsync().AsTask().Wait();
        }
    }

    /// <summary>
    /// This name must match the [Collection("LibraryService")] attribute on test classes. Only
    /// those classes share this one fixture instance.
    /// </summary>
    [CollectionDefinition("LibraryService")]
    public class LibraryServiceCollection : ICollectionFixture<LibraryServiceFixture>
    {
    }
}
