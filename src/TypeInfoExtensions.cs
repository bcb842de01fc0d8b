/*
 * Extension wrappers over TypeInfo reflection calls, with the attribute lookup in Try form.
 */
using System.Reflection;

namespace Melnoren.Zeebe;

/// <summary>
/// Reflection helpers used to find worker classes.
/// </summary>
internal static class TypeInfoExtensions
{
    internal static bool TryGetAttribute<T>(this TypeInfo type, out T attribute) where T : Attribute
    {
        // This is null when T is absent, since the ! only hushes the compiler; more than one T
        // makes GetCustomAttribute throw.
        attribute = type.GetCustomAttribute<T>()!;

        return attribute != null;
    }

    internal static bool IsBasedOn(this TypeInfo type, Type baseType)
    {
        return type.IsSubclassOf(baseType);
    }

    internal static bool HasAttribute<T>(this TypeInfo type) where T : Attribute
    {
        return type.IsDefined(typeof(T));
    }
}
