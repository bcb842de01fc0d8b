/*
 * Public entry points for registering the Zeebe services. One takes a service collection with
 * explicit configuration, the other a WebApplicationBuilder with its own configuration, and both
 * defer to ZeebeUtils.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

namespace Melnoren.Zeebe;

public static class ZeebeExtensions
{
    public static void ConfigureZeebe(this IServiceCollection services, IConfiguration configuration)
    {
        ZeebeUtils.ConfigureZeebe(services, configuration);
    }

    public static void ConfigureZeebe(this WebApplicationBuilder builder)
    {
        ZeebeUtils.ConfigureZeebe(builder.Services, builder.Configuration);
    }
}
