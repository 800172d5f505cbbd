// Stand-in for the POS front-end program: it receives print jobs, order notifications, payment
// reports, order calls and cash-box kicks from Common's client helpers over HTTP on 127.0.0.1 and
// appends each, as received, to a log file ("<kind>\t<body>" per line), which a run or test reads.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using System.IO;

namespace PosClient
{
    public static class Program
    {
        private static readonly object _gate = new object();

        /// <summary>
        /// Starts the stand-in on url (e.g. http://127.0.0.1:5090) writing to logPath; dispose or StopAsync ends it.
        /// </summary>
        public static WebApplication Start(string url, string logPath)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            foreach (var kind in new[] { "print", "notify", "payment", "call", "cashbox" })
            {
                app.MapPost("/" + kind, async (HttpRequest request) =>
                {
                    var body = await new StreamReader(request.Body).ReadToEndAsync();
                    lock (_gate)
                    {
                        File.AppendAllText(logPath, $"{kind}\t{body}\n");
                    }
                });
            }
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// Args: [url] [log file]; defaults http://127.0.0.1:5090 and posclient.log.
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5090", args.Length > 1 ? args[1] : "posclient.log").WaitForShutdown();
        }
    }
}
