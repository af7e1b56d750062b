/*
 * Hosted service that resolves the background job manager and runs it until the host's stopping
 * token signals shutdown.
 */
using BribeVik.Framework.Dependency;

namespace BribeVik.Framework.Core.Host;

using BribeVik.Framework.Background;
using Microsoft.Extensions.Hosting;

public class EBackgroundJobHostedService : BackgroundService
{
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        return Instance<IBackgroundJobManager>.Value.RunUntilShutdownAsync(stoppingToken);
    }
}
