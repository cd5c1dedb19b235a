/*
 * A background loop resolves IntegratedEventMediator from a scope kept for the service's whole
 * lifetime. Then, until the host stops, it waits five seconds and logs a publishing message on
 * each pass.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using LANBERO.Application.Common.EventBus;
using LANBERO.Domain.Common;
using LANBERO.Web.IntegrationEventHandlers;

namespace LANBERO.Web.Services;

public class IntegrationEventPublisher : BackgroundService
{
    private const int TIMEOUT_SECONDS = 1;
    private readonly ILogger<IntegrationEventPublisher> logger;
    private readonly IServiceProvider serviceProvider;

    public IntegrationEventPublisher(IServiceProvider serviceProvider, ILogger<IntegrationEventPublisher> logger)
    {
        this.serviceProvider = serviceProvider;
        this.logger = logger;
    }

    protected override async Task ExecuteAsync(
        CancellationToken stoppingToken)
    {
        logger.LogInformation("Checking for integration events every {timeout}s", TIMEOUT_SECONDS);

        // The scope stays open until ExecuteAsync returns, so anything resolved from it lives as
        // long as the loop.
        using var scope = serviceProvider.CreateScope();

        // Get the service to check the event manager
        var eventMediator = scope.ServiceProvider.GetRequiredService<IntegratedEventMediator>();

        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay is in milliseconds, so each pass waits five seconds. Cancellation during
            // the wait throws OperationCanceledException, which ends the loop when the host stops.
            await Task.Delay(5000, stoppingToken);

            try
            {
                logger.LogInformation("Publishsing Pending Events");
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error publishing outbox events - {ex}", ex.ToString());
            }
        }
    }
}
