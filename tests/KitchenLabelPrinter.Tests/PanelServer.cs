using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace KitchenLabelPrinter.Tests;

/// <summary>
/// Runs the panel server stand-in (built by stubs/build.sh) with its sample data on a free
/// loopback port, for as long as the test class that holds it.
/// </summary>
public sealed class PanelServer : IDisposable
{
    public const string Email = "cozinha@restaurante.example";
    public const string Password = "senha123";

    private readonly Process _process;

    public string Url { get; }

    public PanelServer()
    {
        // Binding port 0 lets the system pick a free loopback port. The port is read, and the
        // listener is stopped so the server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // Five levels up from the test output folder (bin/configuration/framework under the test
        // project) reaches the repository root.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/PanelServer"));
        var start = new ProcessStartInfo("dotnet", $"\"{stubs}/bin/out/PanelServer.dll\" \"{stubs}/sample.json\" --urls {Url}")
        {
            UseShellExecute = false
        };
        // Lowers the server's logging to warnings so it does not flood the test output.
        start.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
        _process = Process.Start(start)!;

        using var client = new HttpClient();
        // Retries GET /login every 200 ms until it succeeds. Once 100 attempts (about 20 s) are
        // used up or the process has exited, the filter is false and the exception fails the
        // constructor.
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                client.GetAsync(Url + "/login").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (Exception) when (attempt < 100 && !_process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}
