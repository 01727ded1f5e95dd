/*
 * Builds and runs the PIM web host on Kestrel with IIS integration and the Startup class.
 * Configuration comes from JSON files that SettingsHelper adds after it is initialised with the
 * module name, the environment name and the application's base directory. Logging is reset to the
 * debug, console and log4net providers.
 */
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PelveTix.Shared.Core.Configuration;

namespace PelveTix.PIM.Server
{
    public class Program
    {
        private const string moduleName = "PIM";

        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseKestrel();
                    webBuilder.UseContentRoot(Directory.GetCurrentDirectory());
                    webBuilder.UseIISIntegration();
                    webBuilder.UseStartup<Startup>();
                    // Startup errors are captured and detailed errors are enabled, so a failing
                    // startup shows the exception instead of the host just stopping.
                    webBuilder.CaptureStartupErrors(true);
                    webBuilder.UseSetting("detailedErrors", "true");
                    webBuilder.ConfigureAppConfiguration((hostingContext, config) =>
                    {
                        // Settings are located from the running assembly's base directory, while
                        // the content root is the current working directory; the two can differ
                        // when the process is started from another folder.
                        string basePath = System.AppDomain.CurrentDomain.BaseDirectory;
                        IWebHostEnvironment environment = hostingContext.HostingEnvironment;
                        SettingsHelper.Init(moduleName, environment.EnvironmentName, basePath);
                        SettingsHelper.AddJsonFiles(config);
                    });
                }).ConfigureLogging(logging =>
                {
                    // Clearing first drops the default builder's providers, so only the three
                    // added below receive log output.
                    logging.ClearProviders();
                    logging.AddDebug();
                    logging.AddConsole();
                    logging.AddLog4Net("log4net.config");
                })
            ;
    }
}
