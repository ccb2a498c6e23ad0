using System;
using System.Linq;
using System.Threading;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Host;
using CALRIBEX.LANVARO.UI.Module;

namespace LANVARO.Example.Host
{
    public static class Program
    {
        /// <summary>
        /// Creates the application with the UI module, the audit trail and the sample model. Options: `--enable-2fa`.
        /// </summary>
        public static Application CreateApplication(string[] args)
        {
            var application = new Application();
            application.Configuration.Security.Enable2Factor = args.Contains("--enable-2fa");
            application.Mapping.Modules.RegisterModule<LANVAROWebApplication>();
            application.Mapping.Modules.RegisterModule<AuditTrailModule>();
            application.Mapping.Modules.RegisterModule<SampleModule>();
            return application;
        }

        /// <summary>
        /// Serves the example on the URL of the first non-option argument (default http://127.0.0.1:5080/) until stopped.
        /// </summary>
        public static void Main(string[] args)
        {
            var url = args.FirstOrDefault(i => !i.StartsWith("--")) ?? "http://127.0.0.1:5080/";
            var application = CreateApplication(args);
            using (new WebHost(application, url))
            {
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine("LANVARO example host listening on " + url + " (Ctrl+C stops)");
                stop.Wait();
            }
        }
    }
}
