// Stand-in for the Zeebe.Client package: a job worker that polls the gateway on its own.
using System.Net.Http.Json;
using Zeebe.Client.Api.Responses;
using Zeebe.Client.Impl.Responses;

namespace Zeebe.Client.Api.Worker;

public class JobWorkerBuilder : IDisposable
{
    private readonly ZeebeClient _client;
    private readonly CancellationTokenSource _stop = new();
    private string _jobType = string.Empty;
    private Func<IJobClient, IJob, Task> _handler = (_, _) => Task.CompletedTask;
    private int _maxJobsActive = 32;
    private byte _handlerThreads = 1;
    private TimeSpan _timeout = TimeSpan.FromSeconds(30);
    private string[] _fetchVariables = Array.Empty<string>();

    internal JobWorkerBuilder(ZeebeClient client)
    {
        _client = client;
    }

    public JobWorkerBuilder JobType(string jobType)
    {
        _jobType = jobType;

        return this;
    }

    public JobWorkerBuilder Handler(Func<IJobClient, IJob, Task> handler)
    {
        _handler = handler;

        return this;
    }

    public JobWorkerBuilder MaxJobsActive(int maxJobsActive)
    {
        _maxJobsActive = maxJobsActive;

        return this;
    }

    public JobWorkerBuilder HandlerThreads(byte handlerThreads)
    {
        _handlerThreads = handlerThreads;

        return this;
    }

    public JobWorkerBuilder Timeout(TimeSpan timeout)
    {
        _timeout = timeout;

        return this;
    }

    public JobWorkerBuilder FetchVariables(params string[] fetchVariables)
    {
        _fetchVariables = fetchVariables;

        return this;
    }

    /// <summary>
    /// Returns at once; polling goes on in the background until the returned worker is disposed.
    /// </summary>
    public IDisposable Open()
    {
        _ = Task.Run(Poll);

        return this;
    }

    public void Dispose()
    {
        _stop.Cancel();
    }

    private async Task Poll()
    {
        var threads = new SemaphoreSlim(_handlerThreads);

        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var body = new { type = _jobType, maxJobsActive = _maxJobsActive, timeout = (long)_timeout.TotalMilliseconds, fetchVariables = _fetchVariables };

                var content = await _client.Call("jobs/activate", body, _stop.Token);

                var jobs = await content.ReadFromJsonAsync<List<Job>>() ?? new List<Job>();

                if (jobs.Count > 0)
                {
                    await Task.WhenAll(jobs.Select(job => Handle(job, threads)));

                    continue;
                }
            }
            catch (Exception)
            {
                // The gateway is unreachable or refused the call: try again after the pause.
            }

            await Task.Delay(200);
        }
    }

    /// <summary>
    /// A handler that throws fails its job with the exception's message and one retry less.
    /// </summary>
    private async Task Handle(IJob job, SemaphoreSlim threads)
    {
        await threads.WaitAsync();

        try
        {
            await _handler(_client, job);
        }
        catch (Exception exception)
        {
            await _client.NewFailCommand(job.Key).Retries(job.Retries - 1).ErrorMessage(exception.Message).Send();
        }
        finally
        {
            threads.Release();
        }
    }
}
