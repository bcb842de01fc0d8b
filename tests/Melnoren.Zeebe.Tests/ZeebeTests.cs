using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Melnoren.Exceptions;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Xunit;
using Zeebe.Client;

namespace Melnoren.Zeebe.Tests;

public class ZeebeTests : IClassFixture<GatewayFixture>
{
    private readonly GatewayFixture _fixture;

    public ZeebeTests(GatewayFixture fixture)
    {
        _fixture = fixture;
    }

    [Fact]
    public async Task Workers_CompleteOrFailGreetJobsOverPlainText()
    {
        // A second name shows that the worker keeps taking jobs; the greeting appears because the
        // complete endpoint merges its variables into the job's own.
        Assert.Equal("Hello, Ada", (string?)(await Greet("Ada"))["variables"]!["greeting"]);
        Assert.Equal("Hello, Bo", (string?)(await Greet("Bo"))["variables"]!["greeting"]);

        // An empty name is failed with retries 0, which the gateway turns into the state failed
        // rather than activatable.
        var failed = await Greet("");

        Assert.Equal("failed", (string?)failed["state"]);
        Assert.Equal("name is empty", (string?)failed["errorMessage"]);
    }

    [Theory]
    [InlineData("other:gateway")]
    [InlineData("zeebe:oauth:client_id")]
    public void ConfigureZeebe_RegistersNothingWithoutAGateway(string key)
    {
        var services = new ServiceCollection();

        // Neither an unrelated section nor oauth settings without zeebe:gateway may add any
        // service.
        services.ConfigureZeebe(Configuration((key, "value")));

        Assert.Empty(services);
    }

    [Fact]
    public async Task HealthCheck_HealthyWithTheGatewayElseTheFailureStatus()
    {
        Assert.Equal(HealthStatus.Healthy, await CheckHealth(_fixture.PlainGateway));
        // Nothing listens on a just-freed port, so the check fails and reports the Degraded status
        // that Provider sets.
        Assert.Equal(HealthStatus.Degraded, await CheckHealth($"localhost:{GatewayFixture.FreePort()}"));
    }

    [Fact]
    public async Task OAuth_SendsTheCachedTokenElseThrowsCaughtException()
    {
        var provider = Provider(OAuth("oauth/token", "secret"));

        await provider.GetRequiredService<IZeebeClient>().TopologyRequest().Send();

        // The token fetched from the secure gateway's /oauth/token is stored under
        // zeebe_oauth_token.
        Assert.NotEmpty(provider.GetRequiredService<IDistributedCache>().GetString("zeebe_oauth_token")!);

        var expiring = Provider(OAuth("oauth/token", "secret", _fixture.ExpiringGateway));

        await expiring.GetRequiredService<IZeebeClient>().TopologyRequest().Send();

        // With expires_in 0 the call still gets a token, but none is left in the cache.
        Assert.Null(expiring.GetRequiredService<IDistributedCache>().GetString("zeebe_oauth_token"));

        var refused = Provider(OAuth("oauth/token", "wrong")).GetRequiredService<IZeebeClient>();

        var exception = await Assert.ThrowsAsync<CaughtException>(() => refused.TopologyRequest().Send());

        // A wrong secret gets a 401 from the token server, and that surfaces as a CaughtException
        // with code 980.
        Assert.Equal("980", exception.Code);
    }

    [Fact]
    public async Task Cloud_WinsOverOAuth()
    {
        var settings = OAuth("wrong", "secret").Append(("zeebe:cloud:client_id", "app")).Append(("zeebe:cloud:client_secret", "secret"));

        // The oauth URL ends in wrong and cannot yield a token, so this call can succeed only if
        // the cloud client_id and secret are used.
        await Provider(settings.ToArray()).GetRequiredService<IZeebeClient>().TopologyRequest().Send();
    }

    [Fact]
    public void HostingStartup_RegistersWithoutConfigureZeebe()
    {
        // The startup assembly is loaded while the builder is created; no provider is built, so
        // localhost:1 is never contacted.
        var builder = WebApplication.CreateBuilder(new[] { "--hostingStartupAssemblies=Melnoren.Zeebe", "--zeebe:gateway=localhost:1" });

        Assert.Contains(builder.Services, x => x.ServiceType == typeof(IZeebeClient));
    }

    private (string, string)[] OAuth(string path, string secret, string? gateway = null)
    {
        gateway ??= _fixture.SecureGateway;

        return new[]
        {
            ("zeebe:gateway", gateway),
            ("zeebe:oauth:authorization_server_url", $"https://{gateway}/{path}"),
            ("zeebe:oauth:client_id", "app"),
            ("zeebe:oauth:client_secret", secret)
        };
    }

    private static IConfiguration Configuration(params (string Key, string Value)[] settings)
    {
        return new ConfigurationBuilder()
            .AddInMemoryCollection(settings.Select(x => KeyValuePair.Create(x.Key, (string?)x.Value)))
            .Build();
    }

    /// <summary>
    /// The health check's failure status is set to Degraded, so a fixed Unhealthy shows.
    /// </summary>
    private static ServiceProvider Provider(params (string, string)[] settings)
    {
        var services = new ServiceCollection();

        services.AddLogging();
        services.AddDistributedMemoryCache();
        services.ConfigureZeebe(Configuration(settings));
        // The lambda runs only when HealthCheckServiceOptions is first resolved, and Single() then
        // throws unless exactly one health check was registered.
        services.Configure<HealthCheckServiceOptions>(x => x.Registrations.Single().FailureStatus = HealthStatus.Degraded);

        return services.BuildServiceProvider();
    }

    private static async Task<HealthStatus> CheckHealth(string gateway)
    {
        var report = await Provider(("zeebe:gateway", gateway)).GetRequiredService<HealthCheckService>().CheckHealthAsync();

        return report.Status;
    }

    /// <summary>
    /// Hands a greet job to the plain gateway and waits until the example's worker is done with it.
    /// </summary>
    private async Task<JsonNode> Greet(string name)
    {
        using var http = new HttpClient { BaseAddress = new Uri($"http://{_fixture.PlainGateway}/") };

        var response = await http.PostAsJsonAsync("jobs", new { type = "greet", variables = new { name }, retries = 3 });

        var key = (long)(await response.Content.ReadFromJsonAsync<JsonNode>())!["key"]!;

        // Polls every 200 ms; after 300 tries, about a minute, the job is returned in whatever
        // state it has, so the asserts fail rather than the test hanging.
        for (var attempt = 0; ; attempt++)
        {
            var job = (await http.GetFromJsonAsync<JsonNode>($"jobs/{key}"))!;

            if ((string?)job["state"] is "completed" or "failed" || attempt == 300)
            {
                return job;
            }

            await Task.Delay(200);
        }
    }
}
