/*
 * Reads the zeebe configuration section and, when a gateway is set, registers the options, token
 * supplier, IZeebeClient factory, worker host and a health check. GetClient picks one of three
 * connection modes, checked in order: cloud credentials first, then plaintext when OAuth is
 * incomplete, then an encrypted channel with the OAuth token supplier.
 */
using Melnoren.Zeebe.Backgrounds;
using Melnoren.Zeebe.Healths;
using Melnoren.Zeebe.Options;
using Melnoren.Zeebe.Suppliers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Zeebe.Client;
using Zeebe.Client.Api.Builder;
using Zeebe.Client.Impl.Builder;

namespace Melnoren.Zeebe;

internal static class ZeebeUtils
{
    internal static void ConfigureZeebe(IServiceCollection services, IConfiguration configuration)
    {
        var hasOptions = configuration.TryGetOptions("zeebe", out ZeebeOptions options);

        // Without a gateway nothing is registered, so no client, workers or health check exist.
        if (!hasOptions || !options.IsConfigured)
        {
            return;
        }
        
        services.AddSingleton(options);

        // The nested option objects are registered separately so that the token supplier can
        // resolve OAuthOptions directly.
        services.AddSingleton(options.Cloud);
        services.AddSingleton(options.OAuth);

        // Registered even when OAuth is not configured. GetClient resolves it only on the OAuth
        // path, and the singleton is built only on first resolution.
        services.AddSingleton<IAccessTokenSupplier, ZeebeTokenSupplier>();
        // The factory runs once, on first resolution, which fixes the connection mode for the
        // lifetime of the process.
        services.AddSingleton<IZeebeClient>(GetClient);
            
        services.AddHostedService<ZeebeBackgroundService>();

        ConfigureHealthCheck(services);
    }

    private static void ConfigureHealthCheck(this IServiceCollection services)
    {
        // A topology request slower than 10 seconds is reported with the check's failure status.
        var duration = TimeSpan.FromSeconds(10);
        
        services.AddHealthChecks()
            .AddCheck<ZeebeHealthCheck>("zeebe", timeout: duration);
    }

    private static IZeebeClient GetClient(IServiceProvider provider)
    {
        var options = provider.GetRequiredService<ZeebeOptions>();

        // Cloud settings take precedence even when OAuth is also configured, and the gateway value
        // serves as the cloud contact point.
        if (options.Cloud.IsConfigured)
        {
            return CamundaCloudClientBuilder.Builder()
                .UseClientId(options.Cloud.ClientId)
                .UseClientSecret(options.Cloud.ClientSecret)
                .UseContactPoint(options.Gateway)
                .Build();
        }
        
        // A gateway with neither cloud nor complete OAuth settings is reached over an unencrypted
        // connection.
        if (!options.OAuth.IsConfigured)
        {
            return new ZeebeClientBuilder()
                .UseGatewayAddress(options.Gateway)
                .UsePlainText()
                .Build();
        }

        var supplier = provider.GetRequiredService<IAccessTokenSupplier>();

        return ZeebeClient.Builder()
            .UseGatewayAddress(options.Gateway)
            .UseTransportEncryption()
            .UseAccessTokenSupplier(supplier)
            .Build();
    }
}
