/*
 * Hosting startup hook, registered through the assembly attribute, that lets a web host add the
 * Zeebe services from its configuration without calling ConfigureZeebe itself.
 */
using Melnoren.Zeebe.Hostings;
using Microsoft.AspNetCore.Hosting;

[assembly: HostingStartup(typeof(ZeebeHostingStartup))]

namespace Melnoren.Zeebe.Hostings;

internal class ZeebeHostingStartup : IHostingStartup
{
    public void Configure(IWebHostBuilder builder)
    {
        builder.ConfigureServices((context, services) =>
        {
            ZeebeUtils.ConfigureZeebe(services, context.Configuration);
        });
    }
}
