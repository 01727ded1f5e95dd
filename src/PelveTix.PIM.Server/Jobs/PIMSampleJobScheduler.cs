/*
 * Keeps PIMSampleJob on or off the recurring schedule according to the mail settings' task flag.
 * When the flag is on, the job is added with the mail settings' cron expression, and when it is
 * off, the job is removed. The two methods test opposite values of the same flag, so for one
 * settings object only one of them acts, and neither uses the tenant or environment services.
 */
using PelveTix.Shared.Core.Configuration;
using PelveTix.Shared.Core.Services;
using PelveTix.Shared.Server.Configuration;
using PelveTix.Shared.Server.Jobs;

namespace PelveTix.PIM.Server.Jobs
{
    public class PIMSampleJobScheduler : IJobScheduler
    {
        public void ScheduleJobs(AppSettings appSettings, IJobManager jobManager,
            IAllowedTenantService allowedTenantService, IEnvironmentHandler environmentHandler)
        {
            if (appSettings.MailSettings.TaskEnabled)
            {
                jobManager.AddRecurringJob<PIMSampleJob>(appSettings.MailSettings.CronSchedulingExpression);
            }
        }

        public void RemoveDisabledJobsFromSchedule(AppSettings appSettings, IJobManager jobManager,
            IAllowedTenantService allowedTenantService, IEnvironmentHandler environmentHandler)
        {
            if (!appSettings.MailSettings.TaskEnabled)
            {
                jobManager.RemoveRecurringJobFromSchedule<PIMSampleJob>();
            }
        }
    }
}
