// Stand-in for the Zeebe.Client package: talks to the gateway stand-in over HTTP + JSON.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Zeebe.Client.Api.Commands;
using Zeebe.Client.Api.Worker;
using Zeebe.Client.Impl.Builder;

namespace Zeebe.Client;

public class ZeebeClient : IZeebeClient
{
    private readonly HttpClient _http;
    private readonly Func<CancellationToken, Task<string>>? _token;

    internal ZeebeClient(string baseAddress, Func<CancellationToken, Task<string>>? token)
    {
        _http = new HttpClient { BaseAddress = new Uri(baseAddress) };
        _token = token;
    }

    public static ZeebeClientBuilder Builder()
    {
        return new ZeebeClientBuilder();
    }

    public GatewayCommand TopologyRequest()
    {
        return new GatewayCommand(this, "topology", null);
    }

    public JobWorkerBuilder NewWorker()
    {
        return new JobWorkerBuilder(this);
    }

    public GatewayCommand NewCompleteJobCommand(long jobKey)
    {
        return new GatewayCommand(this, $"jobs/{jobKey}/complete", new());
    }

    public GatewayCommand NewFailCommand(long jobKey)
    {
        return new GatewayCommand(this, $"jobs/{jobKey}/fail", new());
    }

    /// <summary>
    /// Sends the bearer token when a token source is set; throws when the call does not succeed.
    /// </summary>
    internal async Task<HttpContent> Call(string path, object? body, CancellationToken token)
    {
        // Calls go as HTTP GET or POST with JSON here, not over gRPC as in Zeebe.Client.
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, path);

        if (body != null)
        {
            request.Content = JsonContent.Create(body);
        }

        if (_token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", await _token(token));
        }

        var response = await _http.SendAsync(request, token);

        // Failures surface as HttpRequestException here, whereas Zeebe.Client raises gRPC's
        // RpcException.
        response.EnsureSuccessStatusCode();

        return response.Content;
    }
}
