/*
 * Supplies OAuth access tokens for the Zeebe client using the client-credentials grant against the
 * configured authorization server. It reads the distributed cache first. On a miss it posts the
 * form built by GetContent, parses access_token and expires_in, and stores the token under a fixed
 * key, so every instance sharing the cache reuses it. A failed status or an unparsable body raises
 * CaughtException with the values from ZeebeConstants.
 */
using System.Net.Http;
using Newtonsoft.Json;
using Zeebe.Client.Api.Builder;
using Microsoft.Extensions.DependencyInjection;
using Melnoren.Zeebe.Options;
using Melnoren.Exceptions;
using Microsoft.Extensions.Caching.Distributed;
using Google.Apis.Auth.OAuth2;

namespace Melnoren.Zeebe.Suppliers;

internal class ZeebeTokenSupplier : IAccessTokenSupplier, ITokenAccess
{
    private readonly OAuthOptions _options;
    private readonly IDistributedCache _cache;

    public ZeebeTokenSupplier(IServiceProvider provider)
    {
        _options = provider.GetRequiredService<OAuthOptions>();
        _cache = provider.GetRequiredService<IDistributedCache>();
    }

    public async Task<string> GetAccessTokenForRequestAsync(string? authUri = null, CancellationToken cancellationToken = new())
    {
        return await GetToken(cancellationToken);
    }

    private async Task<string> GetToken(CancellationToken cancellationToken)
    {
        // The key is fixed, so a cache holds one token at a time, whatever the client settings.
        var token = await _cache.GetStringAsync(ZeebeConstants.DEFAULT_OAUTH_CACHE_KEY, cancellationToken);

        // An empty string is treated as a miss, just like the null returned for an absent key.
        if (!string.IsNullOrEmpty(token))
        {
            return token;
        }
        
        using var client = new HttpClient();
        
        using var response = await client.PostAsync(_options.AuthorizationServerUrl, GetContent(), cancellationToken);

        // Any non-success status, such as a 401 for bad credentials, becomes a CaughtException
        // rather than an HTTP error.
        if (!response.IsSuccessStatusCode)
        {
            throw new CaughtException(ZeebeConstants.DEFAULT_OAUTH_ERROR_CODE, ZeebeConstants.DEFAULT_OAUTH_ERROR_MESSAGE);
        }

        var result = await response.Content.ReadAsStringAsync(cancellationToken);
        
        var model = JsonConvert.DeserializeObject<TokenSupplierModel>(result);

        // DeserializeObject returns null for an empty or literal-null body, while malformed JSON
        // throws instead.
        if (model == null)
        {
            throw new CaughtException(ZeebeConstants.DEFAULT_OAUTH_ERROR_CODE, ZeebeConstants.DEFAULT_OAUTH_ERROR_MESSAGE);
        }
        
        // Caching for 80% of the lifetime renews before expiry; e.g. expires_in 300 gives 240
        // seconds. A missing expires_in gives 0, so the token is not cached at all.
        var expires = model.ExpiresIn * 0.8;

        if (expires > 0)
        {
            await _cache.SetStringAsync(ZeebeConstants.DEFAULT_OAUTH_CACHE_KEY, model.AccessToken, new DistributedCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromSeconds(expires)
            }, cancellationToken);
        }
        
        return model.AccessToken;
    }

    private HttpContent GetContent()
    {
        var values = new List<KeyValuePair<string, string>>
        {
            new("grant_type", "client_credentials"),
            new("client_id", _options.ClientId),
            new("client_secret", _options.ClientSecret)
        };

        // FormUrlEncodedContent sends the pairs as application/x-www-form-urlencoded, which is the
        // body format of the client-credentials grant.
        return new FormUrlEncodedContent(values);
    }

    /// <summary>
    /// Only the two response fields this class reads are mapped, and Newtonsoft skips any other
    /// JSON properties.
    /// </summary>
    private class TokenSupplierModel
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
    }
}
