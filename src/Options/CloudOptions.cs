/*
 * Camunda Cloud credentials bound from the zeebe:cloud section. When both are set, ZeebeUtils
 * builds a cloud client instead of a plain or OAuth one.
 */
using Microsoft.Extensions.Configuration;

namespace Melnoren.Zeebe.Options;

internal class CloudOptions
{
    internal bool IsConfigured =>
        !string.IsNullOrEmpty(ClientId) &&
        !string.IsNullOrEmpty(ClientSecret);

    [ConfigurationKeyName("client_id")]
    public string ClientId { get; set; } = string.Empty;
    
    [ConfigurationKeyName("client_secret")]
    public string ClientSecret { get; set; } = string.Empty;
}
