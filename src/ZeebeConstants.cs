/*
 * Fixed values used by the token supplier: its cache key and the code and message of the
 * CaughtException it throws.
 */
namespace Melnoren.Zeebe;

internal static class ZeebeConstants
{
    internal const string DEFAULT_OAUTH_CACHE_KEY = "zeebe_oauth_token";
    internal const string DEFAULT_OAUTH_ERROR_CODE = "980";
    internal const string DEFAULT_OAUTH_ERROR_MESSAGE = "Unauthorized";
}
