// Stand-in for the Zeebe.Client package: supplies the bearer token sent on every gateway call.
using Google.Apis.Auth.OAuth2;

namespace Zeebe.Client.Api.Builder;

public interface IAccessTokenSupplier : ITokenAccess
{
}
