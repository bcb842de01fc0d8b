/*
 * OAuth client-credentials settings bound from zeebe:oauth, which ZeebeTokenSupplier reads to
 * fetch tokens for the gateway.
 */
using Microsoft.Extensions.Configuration;

namespace Melnoren.Zeebe.Options;

internal class OAuthOptions
{
    /// <summary>
    /// All three values must be non-empty. Otherwise ZeebeUtils falls back to a plaintext
    /// connection, unless the cloud settings apply.
    /// </summary>
    internal bool IsConfigured =>
        !string.IsNullOrEmpty(AuthorizationServerUrl) &&
        !string.IsNullOrEmpty(ClientId) &&
        !string.IsNullOrEmpty(ClientSecret);

    [ConfigurationKeyName("audience")]
    public string Audience { get; set; } = string.Empty;
    
    [ConfigurationKeyName("client_id")]
    public string ClientId { get; set; } = string.Empty;
    
    [ConfigurationKeyName("client_secret")]
    public string ClientSecret { get; set; } = string.Empty;
    
    [ConfigurationKeyName("authorization_server_url")]
    public string AuthorizationServerUrl { get; set; } = string.Empty;
}
