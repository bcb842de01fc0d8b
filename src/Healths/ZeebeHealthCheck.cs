/*
 * Health check that reports the Zeebe gateway as healthy when a topology request completes.
 * Otherwise it returns the registration's failure status with the exception attached.
 */
using Zeebe.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Melnoren.Zeebe.Healths;

internal class ZeebeHealthCheck : IHealthCheck
{
    private readonly IZeebeClient _client;

    public ZeebeHealthCheck(IServiceProvider provider)
    {
        _client = provider.GetRequiredService<IZeebeClient>();
    }

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = new CancellationToken())
    {
        try
        {
            // Any completed round trip to the gateway counts as healthy, and the response content
            // is ignored.
            await _client.TopologyRequest()
                .Send(cancellationToken);
            
            return HealthCheckResult.Healthy();
        }
        catch (Exception exception)
        {
            return new HealthCheckResult(context.Registration.FailureStatus, exception: exception);
        }
    }
}
