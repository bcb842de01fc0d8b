// Stand-in for the Zeebe.Client package: one gateway call, a GET without a body, else a JSON POST.
namespace Zeebe.Client.Api.Commands;

public class GatewayCommand
{
    private readonly ZeebeClient _client;
    private readonly string _path;
    private readonly Dictionary<string, object?>? _body;

    internal GatewayCommand(ZeebeClient client, string path, Dictionary<string, object?>? body)
    {
        _client = client;
        _path = path;
        _body = body;
    }

    public GatewayCommand Variables(string? variables)
    {
        _body!["variables"] = variables;

        return this;
    }

    public GatewayCommand Retries(int retries)
    {
        _body!["retries"] = retries;

        return this;
    }

    public GatewayCommand ErrorMessage(string errorMessage)
    {
        _body!["errorMessage"] = errorMessage;

        return this;
    }

    /// <summary>
    /// Send gives back no reply here, whereas Zeebe.Client's commands return the gateway's
    /// response.
    /// </summary>
    public async Task Send(CancellationToken token = default)
    {
        await _client.Call(_path, _body, token);
    }
}
