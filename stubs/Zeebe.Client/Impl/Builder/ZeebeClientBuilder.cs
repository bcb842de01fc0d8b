// Stand-in for the Zeebe.Client package: builds a client for a gateway address.
using Zeebe.Client.Api.Builder;

namespace Zeebe.Client.Impl.Builder;

public class ZeebeClientBuilder
{
    private string _address = string.Empty;
    /// <summary>
    /// The scheme stays https unless UsePlainText is called, whereas Zeebe.Client makes the caller
    /// pick plain text or encryption before building.
    /// </summary>
    private string _scheme = "https";
    private IAccessTokenSupplier? _supplier;

    public ZeebeClientBuilder UseGatewayAddress(string address)
    {
        _address = address;

        return this;
    }

    public ZeebeClientBuilder UsePlainText()
    {
        _scheme = "http";

        return this;
    }

    public ZeebeClientBuilder UseTransportEncryption()
    {
        _scheme = "https";

        return this;
    }

    public ZeebeClientBuilder UseAccessTokenSupplier(IAccessTokenSupplier supplier)
    {
        _supplier = supplier;

        return this;
    }

    public IZeebeClient Build()
    {
        var supplier = _supplier;

        return new ZeebeClient($"{_scheme}://{_address}/", supplier == null ? null : token => supplier.GetAccessTokenForRequestAsync(null, token));
    }
}
