// Stand-in for the Zeebe.Client package: a client that takes its bearer token from the contact
// point's /oauth/token with its own client credentials.
using System.Net.Http.Json;
using System.Text.Json;

namespace Zeebe.Client.Impl.Builder;

public class CamundaCloudClientBuilder
{
    private readonly HttpClient _http = new();
    private string _clientId = string.Empty;
    private string _clientSecret = string.Empty;
    private string _contactPoint = string.Empty;
    private string? _token;
    private DateTime _expires;

    public static CamundaCloudClientBuilder Builder()
    {
        return new CamundaCloudClientBuilder();
    }

    public CamundaCloudClientBuilder UseClientId(string clientId)
    {
        _clientId = clientId;

        return this;
    }

    public CamundaCloudClientBuilder UseClientSecret(string clientSecret)
    {
        _clientSecret = clientSecret;

        return this;
    }

    public CamundaCloudClientBuilder UseContactPoint(string contactPoint)
    {
        _contactPoint = contactPoint;

        return this;
    }

    public IZeebeClient Build()
    {
        return new ZeebeClient($"https://{_contactPoint}/", GetToken);
    }

    /// <summary>
    /// Keeps the token for half its lifetime.
    /// </summary>
    private async Task<string> GetToken(CancellationToken cancellation)
    {
        if (_token != null && DateTime.UtcNow < _expires)
        {
            return _token;
        }

        var form = new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "client_credentials",
            ["client_id"] = _clientId,
            ["client_secret"] = _clientSecret
        });

        // This asks the contact point itself for the token, whereas Zeebe.Client's Camunda Cloud
        // builder asks a separate authorization server.
        var response = await _http.PostAsync($"https://{_contactPoint}/oauth/token", form, cancellation);

        response.EnsureSuccessStatusCode();

        var body = await response.Content.ReadFromJsonAsync<JsonElement>(cancellation);

        _expires = DateTime.UtcNow.AddSeconds(body.GetProperty("expires_in").GetInt32() / 2.0);
        _token = body.GetProperty("access_token").GetString()!;

        return _token;
    }
}
