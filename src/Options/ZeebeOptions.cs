/*
 * Root of the zeebe configuration section. The gateway address is the only required value, and the
 * nested OAuth and Cloud sections choose how the client authenticates.
 */
using Microsoft.Extensions.Configuration;

namespace Melnoren.Zeebe.Options;

internal class ZeebeOptions
{
    internal bool IsConfigured => !string.IsNullOrEmpty(Gateway);
    
    [ConfigurationKeyName("gateway")]
    public string Gateway { get; set; } = string.Empty;

    [ConfigurationKeyName("oauth")]
    public OAuthOptions OAuth { get; set; } = new();
    
    [ConfigurationKeyName("cloud")]
    public CloudOptions Cloud { get; set; } = new ();
}
