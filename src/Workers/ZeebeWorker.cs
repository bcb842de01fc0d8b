/*
 * Base class for the job handlers that the background service discovers. Subclasses implement
 * ExecuteAsync, and ReceiveAsync is the internal entry that ZeebeHandler calls for each job.
 */
using System.Diagnostics;
using Zeebe.Client.Api.Responses;
using Zeebe.Client.Api.Worker;

namespace Melnoren.Zeebe.Workers;

public abstract class ZeebeWorker
{
    internal async Task ReceiveAsync(IJobClient client, IJob job, CancellationToken cancellation)
    {
        var stopWatch = new Stopwatch();
        
        stopWatch.Start();
        
        try
        {
            // Exceptions from ExecuteAsync propagate to the Zeebe job worker, since the finally
            // block only stops the stopwatch.
            await ExecuteAsync(client, job, cancellation);
        }
        finally
        {
            stopWatch.Stop();
        }
    }

    protected abstract Task ExecuteAsync(IJobClient client, IJob job, CancellationToken cancellation);
}
