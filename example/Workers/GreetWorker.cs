/*
 * Handles jobs of type greet, fetched with only the name variable. Its one output is the job
 * client's fail or complete command, and the fail command's retries of 0 keep the gateway from
 * handing the job out again.
 */
using System.Text.Json.Nodes;
using Melnoren.Zeebe.Workers;
using Zeebe.Client.Api.Responses;
using Zeebe.Client.Api.Worker;

namespace Example.Workers;

/// <summary>
/// Greets the job's "name"; a job without one fails with no retries left.
/// </summary>
[ZeebeTask("greet", FetchVariables = new[] { "name" })]
public class GreetWorker : ZeebeWorker
{
    protected override async Task ExecuteAsync(IJobClient client, IJob job, CancellationToken cancellation)
    {
        // A missing name key and a JSON null both give null here, so they take the failure path
        // below just as "" does.
        var name = (string?)JsonNode.Parse(job.Variables)?["name"];

        if (string.IsNullOrEmpty(name))
        {
            await client.NewFailCommand(job.Key).Retries(0).ErrorMessage("name is empty").Send(cancellation);

            return;
        }

        var variables = new JsonObject { ["greeting"] = $"Hello, {name}" };

        await client.NewCompleteJobCommand(job.Key).Variables(variables.ToJsonString()).Send(cancellation);
    }
}
