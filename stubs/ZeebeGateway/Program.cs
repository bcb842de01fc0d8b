// Stand-in for the Zeebe gateway and, with the settings client_id and client_secret, its OAuth token
// server: a private HTTP + JSON protocol, jobs kept in memory.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);

builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

var app = builder.Build();

var clientId = app.Configuration["client_id"];
var clientSecret = app.Configuration["client_secret"];
var expiresIn = app.Configuration.GetValue("expires_in", 300);
var tokens = new ConcurrentDictionary<string, bool>();
var jobs = new Dictionary<long, GatewayJob>();

app.Use(async (context, next) =>
{
    var token = context.Request.Headers.Authorization.ToString().Replace("Bearer ", string.Empty);

    if (clientId != null && context.Request.Path != "/oauth/token" && !tokens.ContainsKey(token))
    {
        context.Response.StatusCode = 401;

        return;
    }

    await next();
});

app.MapPost("/oauth/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();

    if (clientId == null || form["grant_type"] != "client_credentials" || form["client_id"] != clientId || form["client_secret"] != clientSecret)
    {
        return Results.Unauthorized();
    }

    var token = Guid.NewGuid().ToString("N");

    tokens[token] = true;

    return Results.Json(new { access_token = token, expires_in = expiresIn });
});

// Topology is a fixed answer here (one broker with one partition), not the real cluster's layout.
app.MapGet("/topology", () => new { brokers = new[] { new { host = "localhost", partitions = 1 } } });

app.MapPost("/jobs", (GatewayJob job) =>
{
    lock (jobs)
    {
        // Keys count up from 1 here, whereas Zeebe job keys carry their partition id.
        job.Key = jobs.Count + 1;
        job.State = "activatable";
        jobs[job.Key] = job;
    }

    return job;
});

app.MapGet("/jobs/{key}", (long key) => Change(key, _ => { }));

app.MapPost("/jobs/activate", (JsonObject request) =>
{
    var type = (string)request["type"]!;
    var timeout = (long)request["timeout"]!;
    var fetch = request["fetchVariables"]?.AsArray().Select(x => (string)x!).ToList() ?? new List<string>();

    lock (jobs)
    {
        var activated = jobs.Values.Where(x => x.IsActivatable(type)).Take((int)request["maxJobsActive"]!).ToList();

        foreach (var job in activated)
        {
            job.State = "activated";
            job.Deadline = DateTime.UtcNow.AddMilliseconds(timeout);
        }

        return activated.Select(x => new
        {
            key = x.Key,
            retries = x.Retries,
            variables = new JsonObject(x.Variables.Where(v => fetch.Count == 0 || fetch.Contains(v.Key)).Select(v => KeyValuePair.Create(v.Key, v.Value?.DeepClone()))).ToJsonString()
        }).ToList();
    }
});

app.MapPost("/jobs/{key}/complete", (long key, JsonObject request) => Change(key, job =>
{
    var variables = (string?)request["variables"];

    foreach (var variable in variables == null ? new JsonObject() : JsonNode.Parse(variables)!.AsObject())
    {
        job.Variables[variable.Key] = variable.Value?.DeepClone();
    }

    job.State = "completed";
}));

app.MapPost("/jobs/{key}/fail", (long key, JsonObject request) => Change(key, job =>
{
    job.Retries = (int)request["retries"]!;
    job.ErrorMessage = (string?)request["errorMessage"];
    // Reaching 0 retries only marks the job failed here, whereas Zeebe raises an incident instead.
    job.State = job.Retries > 0 ? "activatable" : "failed";
}));

app.Run();

IResult Change(long key, Action<GatewayJob> change)
{
    lock (jobs)
    {
        if (!jobs.TryGetValue(key, out var job))
        {
            return Results.NotFound();
        }

        change(job);

        return Results.Ok(job);
    }
}
