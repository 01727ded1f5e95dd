/*
 * A recurring background job that, while the mail settings' task flag is on, writes the configured
 * favicon URL to the debug log. Any exception during a run is caught and logged as an error, so it
 * does not leave Run.
 */
using System;
using Microsoft.Extensions.Logging;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Jobs;

namespace PelveTix.PIM.Server.Jobs
{
    public class PIMSampleJob : IJob
    {
        private readonly AppSettings _appSettings;
        private readonly ILogger _logger;

        /// <summary>
        /// Don't remove the constructor - otherwise the job is not beeing executed anymore via DI
        /// </summary>
        public PIMSampleJob(AppSettings appSettings, ILogger<PIMSampleJob> logger)
        {
            _appSettings = appSettings;
            _logger = logger;
        }
        
        public void Run()
        {
            try
            {
                // The flag is checked on every run, so a run that fires after the flag is turned
                // off logs nothing.
                if (_appSettings.MailSettings.TaskEnabled)
                {
                    string message = $"Printing favicon path: {_appSettings.FaviconUrl}";
                    _logger.LogDebug(message);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
            }
        }
    }
}
