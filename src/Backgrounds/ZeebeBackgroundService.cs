/*
 * Hosted service that, at startup, scans the entry assembly for ZeebeWorker subclasses carrying
 * ZeebeTaskAttribute. It resolves or builds each one and opens one Zeebe job subscription per
 * worker through ZeebeHandler. Each handler receives its own child scope of this service's scope.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melnoren.Zeebe.Workers;
using Microsoft.Extensions.Hosting;

namespace Melnoren.Zeebe.Backgrounds;

internal class ZeebeBackgroundService : BackgroundService
{
    private readonly IServiceProvider _provider;

    public ZeebeBackgroundService(IServiceProvider provider)
    {
        // This scope lives as long as the service, and the workers built below are resolved from
        // it.
        _provider = provider.CreateScope().ServiceProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var consumers = GetConsumers();

        var tasks = new List<Task>();

        foreach (var consumer in consumers)
        {
            // The attribute is read again here because it supplies the job type and the limits
            // that the handler needs. GetConsumers has already filtered on it.
            if (!consumer.TryGetAttribute(out ZeebeTaskAttribute attribute))
            {
                continue;
            }

            // GetServiceOrCreateInstance uses a registered service if one exists. Otherwise it
            // constructs the type and fills its constructor parameters from the container.
            if (ActivatorUtilities.GetServiceOrCreateInstance(_provider, consumer) is not ZeebeWorker worker)
            {
                continue;
            }

            var provider = _provider.CreateScope().ServiceProvider;

            var handler = new ZeebeHandler(provider, worker, attribute, stoppingToken);

            tasks.Add(handler.Start());
        }

        // Each Start returns once its subscription is open, so this await finishes while polling
        // continues. The stopping-token registrations in ZeebeHandler close the subscriptions.
        await Task.WhenAll(tasks);
    }

    private static List<TypeInfo> GetConsumers()
    {
        var assembly = Assembly.GetEntryAssembly();

        if (assembly == null)
        {
            // With no entry assembly, no workers are started.
            return new List<TypeInfo>();
        }
        
        return assembly.DefinedTypes
            .Where(x => x.IsBasedOn(typeof(ZeebeWorker)) && x.HasAttribute<ZeebeTaskAttribute>())
            .ToList();
    }
}
