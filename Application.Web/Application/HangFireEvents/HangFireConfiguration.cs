/*
 * Sets up Hangfire with in-memory storage and a processing server, and registers the singleton
 * EventMapping and the scoped mediator that the recurring job resolves. It then schedules the
 * outbox sweep every minute. With in-memory storage, jobs do not survive a restart.
 */
using Hangfire;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.HangFireEvents.Common.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Application.HangFireEvents;

public static class HangFireConfiguration
{
    public static void ConfigureHangfire(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddHangfire(config => config.UseInMemoryStorage());
        services.AddHangfireServer();
        services.AddSingleton<EventMapping>();
        services.AddScoped<IntegratedEventMediator>();
    }

    /// <summary>
    /// AddOrUpdate is keyed by the job id, so calling this again replaces the schedule instead of
    /// adding a second job.
    /// </summary>
    public static void ConfigureHangFireJobs(this IApplicationBuilder app) =>
        app.ApplicationServices.GetRequiredService<IRecurringJobManager>().AddOrUpdate<IntegratedEventMediator>(
            "integration-events", mediator => mediator.PublishPendingEventsAsync(), Cron.Minutely());
}
