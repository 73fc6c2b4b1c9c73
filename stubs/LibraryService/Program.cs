// Starts the stand-in for the library's cbs web service where --urls says:
// dotnet run --project stubs/LibraryService -- --urls http://127.0.0.1:5080
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

string urls = new ConfigurationBuilder().AddCommandLine(args).Build()["urls"] ?? "http://127.0.0.1:5080";
LibraryService.ServiceHost.Start(urls).WaitForShutdown();
