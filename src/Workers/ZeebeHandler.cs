/*
 * Wraps one ZeebeWorker in a Zeebe job subscription. The attribute supplies the job type,
 * concurrency and timeout, and each activated job is passed to the worker's ReceiveAsync. The
 * host's stopping token closes the subscription.
 */
using Zeebe.Client;
using Zeebe.Client.Api.Responses;
using Zeebe.Client.Api.Worker;
using Microsoft.Extensions.DependencyInjection;

namespace Melnoren.Zeebe.Workers;

internal class ZeebeHandler
{
    private readonly ZeebeTaskAttribute _attribute;
    private readonly CancellationToken _cancellation;
    private readonly IZeebeClient _client;
    private readonly ZeebeWorker _worker;

    internal ZeebeHandler(IServiceProvider provider, ZeebeWorker worker, ZeebeTaskAttribute attribute, CancellationToken cancellation)
    {
        _attribute = attribute;
        _worker = worker;
        _cancellation = cancellation;
        // Resolved from the per-handler scope that the background service creates.
        _client = provider.GetRequiredService<IZeebeClient>();
    }

    /// <summary>
    /// Returns once the subscription is opened; polling continues on the client's own threads until
    /// the host stops.
    /// </summary>
    internal async Task Start()
    {
        await Task.CompletedTask;

        var step = _client.NewWorker()
            .JobType(_attribute.Name)
            .Handler(HandlerAsync)
            .MaxJobsActive(_attribute.MaxJobsActive)
            .HandlerThreads(_attribute.HandlerThreads)
            .Timeout(_attribute.Timeout);
    
        // Variables are limited only when names are listed. An empty array leaves the builder
        // default, which fetches all variables.
        if (_attribute.FetchVariables.Any())
        {
            step = step.FetchVariables(_attribute.FetchVariables);
        }

        var worker = step.Open();

        // Registering Dispose on the token closes the job worker when the host stops. If the token
        // is already cancelled, Register runs Dispose at once.
        _cancellation.Register(worker.Dispose);
    }

    private async Task HandlerAsync(IJobClient jobClient, IJob activatedJob)
    {
        // Every job receives the same stopping token, so a running job sees host shutdown but not
        // its own job timeout.
        await _worker.ReceiveAsync(jobClient, activatedJob, _cancellation);
    }
}
