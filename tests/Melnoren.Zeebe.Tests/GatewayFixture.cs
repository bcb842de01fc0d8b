using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Melnoren.Zeebe.Tests;

/// <summary>
/// Runs a plain-text gateway stand-in, two https ones that ask for OAuth tokens (the second gives
/// expires_in 0), and the example app against the plain one, each on a free loopback port; all are
/// ended on dispose.
/// </summary>
public class GatewayFixture : IDisposable
{
    private readonly List<Process> _processes = new();

    public GatewayFixture()
    {
        Start("stubs/ZeebeGateway/ZeebeGateway.dll", $"--urls=http://{PlainGateway}");
        Start("stubs/ZeebeGateway/ZeebeGateway.dll", $"--urls=https://{SecureGateway}", "--client_id=app", "--client_secret=secret");
        Start("stubs/ZeebeGateway/ZeebeGateway.dll", $"--urls=https://{ExpiringGateway}", "--client_id=app", "--client_secret=secret", "--expires_in=0");
        Start("example/Example.dll", $"--zeebe:gateway={PlainGateway}", "--urls=http://127.0.0.1:0");

        WaitUntilListening($"http://{PlainGateway}/");
        WaitUntilListening($"https://{SecureGateway}/");
        WaitUntilListening($"https://{ExpiringGateway}/");
    }

    public string PlainGateway { get; } = $"localhost:{FreePort()}";

    public string SecureGateway { get; } = $"localhost:{FreePort()}";

    public string ExpiringGateway { get; } = $"localhost:{FreePort()}";

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);

        listener.Start();

        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        listener.Stop();

        return port;
    }

    public void Dispose()
    {
        foreach (var process in _processes)
        {
            process.Kill(true);
        }
    }

    /// <summary>
    /// The programs are built beside this one, in their own project folders.
    /// </summary>
    private void Start(string program, params string[] args)
    {
        var folder = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Melnoren.Zeebe.Tests"), Path.GetDirectoryName(program));

        var info = new ProcessStartInfo("dotnet", new[] { Path.Combine(folder, Path.GetFileName(program)), "--Logging:LogLevel:Default=Warning" }.Concat(args));

        _processes.Add(Process.Start(info)!);
    }

    private static void WaitUntilListening(string url)
    {
        using var http = new HttpClient();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                http.GetAsync(url).Wait();

                return;
            }
            catch (AggregateException) when (attempt < 100)
            {
                Thread.Sleep(200);
            }
        }
    }
}
