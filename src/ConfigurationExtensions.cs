using Microsoft.Extensions.Configuration;

namespace Melnoren.Zeebe;

internal static class ConfigurationExtensions
{
    /// <summary>
    /// False when the section does not exist; else the section bound to T, ConfigurationKeyName
    /// names honoured.
    /// </summary>
    internal static bool TryGetOptions<T>(this IConfiguration configuration, string key, out T options) where T : new()
    {
        var section = configuration.GetSection(key);

        options = section.Get<T>() ?? new T();

        return section.Exists();
    }
}
